/*
 * Keeps one simple-protocol client connection alive and shares it with a keyed set of subscribers.
 * Start, the one-shot 20-second timer and disconnect notices all go through TryStartSpc. Under a
 * lock on the instance, it creates the client only from Disconnected and re-arms the timer while a
 * transition is in progress or creation fails. The client's callback moves the state from
 * SpcCreated to Connected, which then connects uninitialized subscribers one after another. It can
 * also move the state to SpcDisconnecting, whose teardown runs on a background task before the
 * next attempt can create a new client. Every status assignment is logged and raised through
 * ConnectionChanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using AESpcNET;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Integration;
using Broadcast.AddIn.Properties;
using Timer = System.Timers.Timer;

namespace Broadcast.AddIn.Monitoring
{
    /// <summary>
    /// Keys are caller-chosen strings, and the values are the subscribers that are connected after
    /// each successful connect and disconnected on teardown or dispose.
    /// </summary>
    public class Protocol : ConcurrentDictionary<String, ISubscriber>, IDisposable
    {
        /// <summary>
        /// Passed as the client id when each new SimpleProtocolClient is created, and logged if
        /// creation yields nothing.
        /// </summary>
        public const String ClientId = "BcServer";

        public bool IsDisposed { get; private set; }
        public event SpcConnectionChangedHandler ConnectionChanged;

        /// <summary>
        /// Transitional states in which no new client may be started. TryStartSpc only re-arms the
        /// timer while one of these holds.
        /// </summary>
        private static readonly SpcConnectionStatus[] BusyConnectionStatus
            = new[]
              {
                  SpcConnectionStatus.Disposing,
                  SpcConnectionStatus.SpcCreated,
                  SpcConnectionStatus.SpcDisconnecting
              };

        private ISimpleProtocolClient _spCli;
        private SpcConnectionStatus _connectionStatus;
        private Timer _timer;
        private String _port;

        public SpcConnectionStatus ConnectionStatus
        {
            get { return _connectionStatus; }
            // Each assignment, even of the same value, is logged and raises ConnectionChanged on
            // the assigning thread. That thread can be a timer thread, a client callback or a
            // thread-pool task from DisconnectInternal or DisposeInternal.
            set
            {
                _connectionStatus = value;
                Log.Info(Resources.SPC命令状态_01, value);
                OnConnectionChanged(value);
            }
        }

        public bool IsBusy
        {
            get { return BusyConnectionStatus.Contains(ConnectionStatus); }
        }

        /// <summary>
        /// The reconnect timer is created here but not started, so nothing connects until Start is
        /// called.
        /// </summary>
        public Protocol(String port)
        {
            _port = port;
            _connectionStatus = SpcConnectionStatus.Disconnected;
            CreateTimer();
        }

        public void Start()
        {
            TryStartSpc();
        }

        public void Reconnect(object sender = null, ElapsedEventArgs e = null)
        {
            TryStartSpc();
        }

        /// <summary>
        /// StartAdvise registers for updates, and the following Request fetches the current value
        /// once and hands it to the same adviseCallback. The subscriber therefore gets an initial
        /// value without waiting for a change. Does nothing after dispose or while no client
        /// exists.
        /// </summary>
        public void Connect(String service, String topic, String item,
            AdviseCallback adviseCallback,
            TextResponseCallback responseCallback,
            BoolResponseCallback statusCallback = null)
        {
            if ((IsDisposed) || (_spCli == null))
                return;

            _spCli.StartAdvise(service, topic, item, adviseCallback, statusCallback);

            _spCli.Request(service, topic, item, data =>
            {
                if (adviseCallback != null)
                    adviseCallback(service, topic, item, data);
            });
        }

        public void Disconnect(String service, String topic, String item, AdviseCallback adviseCallback)
        {
            if ((IsDisposed) || (_spCli == null))
                return;
            _spCli.StopAdvise(service, topic, item, adviseCallback, null);
        }

        /// <summary>
        /// Setting Disposing first makes IsBusy true, so a timer tick or disconnect notice in
        /// flight cannot start a new client. IsDisposed only becomes true later, inside
        /// DisposeInternal on the background task.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
                return;
            ConnectionStatus = SpcConnectionStatus.Disposing;
            try
            {
                DisconnectAllAdvise();
                DestroyTimer();
                Task.Factory.StartNew(DisposeInternal);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// AutoReset is false, so each Start yields at most one Reconnect call 20 seconds later.
        /// The retry chain continues only when TryStartSpc starts the timer again.
        /// </summary>
        private void CreateTimer()
        {
            _timer = new Timer();
            _timer.Interval = 20000;
            _timer.AutoReset = false;
            _timer.Elapsed += Reconnect;
        }

        private void DestroyTimer()
        {
            if (_timer == null)
                return;
            _timer.Elapsed -= Reconnect;
            _timer.AutoReset = false;
            _timer.Stop();
            _timer.Dispose();
        }

        /// <summary>
        /// When the SPC check fails, this returns before touching the timer, so no retry is armed
        /// by this call.
        /// </summary>
        private void TryStartSpc()
        {
            if (IsDisposed)
                return;

            if (_timer == null)
                return;

            if (!Service.CheckSpcExists())
                return;

            try
            {
                _timer.Stop();
                _timer.Interval = 20000;

                Boolean lockTaken = false;
                try
                {
                    // The instance lock serializes attempts from the timer thread, Start and the
                    // disconnect path, so two clients are not created concurrently.
                    Monitor.Enter(this, ref lockTaken);

                    // During a transition, the attempt is postponed by restarting the one-shot
                    // timer. For example, a disconnect notice leaves SpcDisconnecting until the
                    // teardown task finishes, so the next attempt comes 20 seconds later.
                    if (IsBusy)
                    {
                        if (_timer == null)
                            return;

                        _timer.Stop();
                        _timer.Start();
                        return;
                    }

                    if (ConnectionStatus
                        == SpcConnectionStatus.Connected)
                    {
                        if (_timer != null)
                            _timer.Stop();
                        return;
                    }

                    // Any state other than Disconnected at this point ends the attempt without
                    // arming the timer.
                    if (ConnectionStatus
                        != SpcConnectionStatus.Disconnected)
                        return;

                    // On failure, the timer retries in 20 seconds. On success, the status is
                    // SpcCreated, and the client's CONNECTED callback completes the connection.
                    if (!StartSpc())
                    {
                        if (_timer != null)
                            _timer.Start();
                        return;
                    }

                    if (_timer != null)
                        _timer.Stop();
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(this);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// The command line is built from the BcServer settings only when that server is enabled.
        /// Creating the client can raise an exception, and then false is returned and no status
        /// change happens.
        /// </summary>
        private Boolean StartSpc()
        {
            var success = true;

            if (IsDisposed)
                return false;

            Log.Info(Resources.SPC连接中);

            try
            {
                var spc = string.Empty;
                if (Service.ClientConfiguration.BcServer.Enabled)
                {
                    spc = String.Format(Argument.BcServerPath, _port);

                    // A value of -1 leaves the option out. For example, a Timeout of 30 appends "
                    // /timeout 30" to the formatted path.
                    if (Service.ClientConfiguration.BcServer.Timeout != -1)
                        spc = String.Concat(spc, " /timeout ", Service.ClientConfiguration.BcServer.Timeout);

                    if (Service.ClientConfiguration.BcServer.LogLevel != -1)
                        spc = String.Concat(spc, " /loglevel ", Service.ClientConfiguration.BcServer.LogLevel);
                }

                _spCli = new SimpleProtocolClient(ClientId, spc, SpcCallback);

                if (_spCli == null)
                {
                    Log.Warning(Resources.启动交易服务器_01, ClientId, spc);
                    return false;
                }

                ConnectionStatus = SpcConnectionStatus.SpcCreated;
            }
            catch (Exception ex)
            {
                // The do-while runs exactly once so that break can skip the error log. A message
                // containing the HRESULT marker is logged only as a warning, and success is still
                // false.
                do
                {
                    success = false;
                    if (!String.IsNullOrEmpty(ex.Message))
                        if (ex.Message.IndexOf(SpcCategory.HRESULT, StringComparison.OrdinalIgnoreCase) > -1)
                        {
                            Log.Warning(Resources.已加载的SPC实例将尝试复用_01 + ex.Message);
                            break;
                        }

                    Log.Error(ex);
                    return false;
                } while (0 > 1);
            }

            return success;
        }

        /// <summary>
        /// Only CONNECTED and DISCONNECTED change state. The other statuses are just logged.
        /// </summary>
        private void SpcCallback(ISimpleProtocolClient spCli, SPConnectionStatus connectionStatus, String message)
        {
            if (IsDisposed)
                return;
            Log.Info(Resources.SPC消息_01, connectionStatus, message);

            switch (connectionStatus)
            {
                case SPConnectionStatus.SPC_CONNECTED:
                    Log.Info(Resources.SPC连接成功);
                    SpcConnected();
                    break;
                case SPConnectionStatus.SPC_DISCONNECTED:
                    Log.Info(Resources.SPC连接错误_01, message);
                    SpcDisconnected();
                    break;
                case SPConnectionStatus.SPC_MAX_EXCEEDED:
                    Log.Info(Resources.SPC连接失败);
                    return;
                case SPConnectionStatus.SPC_READY:
                    Log.Info(Resources.SPC已连接);
                    return;
                case SPConnectionStatus.SPC_INVALID_INTERFACE:
                    Log.Info(Resources.SPC未授权);
                    return;
            }
        }

        private void SpcConnected()
        {
            if (IsDisposed)
                return;

            // Only a client that this instance created in StartSpc can become Connected, so a
            // repeated CONNECTED notice does not reconnect subscribers twice.
            if (ConnectionStatus
                != SpcConnectionStatus.SpcCreated)
                return;

            ConnectionStatus = SpcConnectionStatus.Connected;
            ConnectAllAdvise();
        }

        private void SpcDisconnected()
        {
            // These guards make repeated DISCONNECTED notices, or ones arriving during dispose,
            // start the teardown at most once per connection.
            if (ConnectionStatus
                == SpcConnectionStatus.Disposing)
                return;
            if (ConnectionStatus
                == SpcConnectionStatus.SpcDisconnecting)
                return;
            if (ConnectionStatus
                == SpcConnectionStatus.Disconnected)
                return;
            ConnectionStatus = SpcConnectionStatus.SpcDisconnecting;
            // The teardown runs in the background, and Reconnect is called right away. It usually
            // finds SpcDisconnecting and so schedules the new attempt on the timer.
            Task.Factory.StartNew(DisconnectInternal);
            Reconnect();
        }

        private void DisconnectInternal()
        {
            try
            {
                DisconnectAllAdvise();

                if (_spCli != null)
                    _spCli.Dispose();

                _spCli = null;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            // Disconnected is set even if the teardown threw, so TryStartSpc can create a fresh
            // client on its next attempt.
            ConnectionStatus = SpcConnectionStatus.Disconnected;
        }

        #region Connect/Disconnect Advise

        private void ConnectAllAdvise()
        {
            if (IsDisposed)
                return;

            if (_spCli == null)
                return;

            // Only subscribers that are not yet initialized are taken, so ones already connected
            // are not connected again.
            List<ISubscriber> subscribers = Values.Where(s => s.Initialized == false).ToList();
            Queue<ISubscriber> queue = new Queue<ISubscriber>(subscribers.Count);
            foreach (ISubscriber s in subscribers)
                queue.Enqueue(s);
            ReconnectSubscribers(queue);
        }

        #endregion Connect/Disconnect Advise

        private void ReconnectSubscribers(Queue<ISubscriber> queue)
        {
            try
            {
                if (queue.Count > 0)
                {
                    // Subscribers connect one at a time: the next is dequeued only when the
                    // previous one's callback fires, whatever its accepted value. With A, B and C
                    // queued, B starts after A calls back. An exception from Connect is logged and
                    // leaves the rest of the queue unconnected.
                    queue.Dequeue().Connect(accepted
                        => ReconnectSubscribers(queue));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Subscribers are only disconnected while a client exists, and an exception from one
        /// subscriber skips the remaining ones.
        /// </summary>
        private void DisconnectAllAdvise()
        {
            if (IsDisposed)
                return;

            if (_spCli == null)
                return;

            try
            {
                foreach (ISubscriber item in Values)
                {
                    item.Disconnect();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Runs on a background task started by Dispose, after the timer is gone. It marks the
        /// instance disposed before releasing the client, so callbacks arriving during the release
        /// return early.
        /// </summary>
        private void DisposeInternal()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            try
            {
                if (_spCli != null)
                {
                    _spCli.Dispose();

                    _spCli = null;
                    Log.Info(Resources.SPC通讯服务器被成功释放);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            ConnectionStatus = SpcConnectionStatus.Disconnected;
        }

        private void OnConnectionChanged(SpcConnectionStatus connectionStatus)
        {
            if (ConnectionChanged != null)
                ConnectionChanged(connectionStatus);
        }
    }
}
