/*
 * Keeps one process-wide subscription client shared by all RTD topics, plus a one-shot 20-second
 * timer that retries the connection until it succeeds. ServerStart creates the timer and makes the
 * first attempt. ConnectData and DisconnectData add and remove topic callbacks on the shared
 * client. Dispose shuts everything down for good, and after that every entry point returns early.
 * TryStartSpc uses the client's busy flag and connection status to decide whether to connect now,
 * retry later or stop retrying.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AESpcNET;
using Broadcast.AddIn.Integration;
using ExcelDna.Integration;
using ExcelDna.Integration.Rtd;

namespace Broadcast.AddIn.Rtd
{
    public class BroadcastRtdManager
    {
        static volatile SimpleProtocolSlim SpcSlim = new SimpleProtocolSlim();
        static volatile System.Timers.Timer Timer = null;
        /// <summary>
        /// Random identifier generated once per load of this type; it is sent to the client on
        /// start and appears in every log line.
        /// </summary>
        public static string ClientId = Guid.NewGuid().ToString();
        public static bool IsDisposed { get; private set; }

        public static bool ServerStart()
        {
            if (IsDisposed)
            {
                return false;
            }

            Log.Info("Rtd Server started - ClientId:{0}", ClientId);

            // An existing timer means a start already happened, so a second ServerStart neither
            // creates another timer nor reconnects.
            if (Timer != null)
            {
                return true;
            }

            // If the client is not disconnected, no timer is created, and TryStartSpc returns at
            // once whenever there is no timer.
            if (SpcSlim.ConnectionStatus != SpcConnectionStatus.Disconnected)
            {
                return true;
            }

            Timer = new System.Timers.Timer();
            Timer.Interval = 20000;
            // With AutoReset false each elapsed event fires once, and TryStartSpc restarts the
            // timer explicitly only when another attempt is needed.
            Timer.AutoReset = false;
            Timer.Elapsed += new System.Timers.ElapsedEventHandler(Reconnect);

            TryStartSpc();
            return true;
        }

        public static void ServerTerminate()
        {
            Log.Info("Rtd Server terminated - ClientId:{0}", ClientId);
        }

        public static int Heartbeat()
        {
            Log.Info("Heartbeat - ClientId:{0}", ClientId);

            if (IsDisposed)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        public static object ConnectData(RtdTopic topic, IList<string> topicInfo, ref bool newValues)
        {
            if (IsDisposed)
            {
                // After Dispose, cells get #NULL! and nothing is subscribed on the released
                // client.
                return ExcelErrorUtil.ToComError(ExcelError.ExcelErrorNull);
            }

            // The default answer is #GETTING_DATA; any later value has to come through the
            // callbacks registered below.
            var response = ExcelErrorUtil.ToComError(ExcelError.ExcelErrorGettingData);

            try
            {
                Log.Info("Connect Data - ClientId:{0} Service:{1} Topic:{2} Item:{3} New:{4}", ClientId, topic.Service, topic.Topic, topic.Item, newValues);

                if (topic == null)
                {
                    return ExcelErrorUtil.ToComError(ExcelError.ExcelErrorRef);
                }

                // Subscribes whatever the connection state, handing over the topic's advise and
                // status callbacks.
                SpcSlim.Subscribe(
                    topic.Service,
                    topic.Topic,
                    topic.Item,
                    new AdviseCallback(topic.AdviseCallback),
                    new BoolResponseCallback(topic.StatusCallback)
                );

                // While the client is connecting or connected, #GETTING_DATA is returned and
                // newValues is left untouched.
                if (SpcSlim.ConnectionStatus != SpcConnectionStatus.Disconnected)
                {
                    return response;
                }

                response = ExcelErrorUtil.ToComError(ExcelError.ExcelErrorGettingData);
                // When the client is disconnected, newValues is set to true along with the same
                // #GETTING_DATA value.
                newValues = true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
                // Exceptions are logged and show up as #NULL! in the cell.
                response = ExcelErrorUtil.ToComError(ExcelError.ExcelErrorNull);
            }

            return response;
        }

        public static void DisconnectData(RtdTopic topic)
        {
            // Don't do anything if the server is disposed
            if (IsDisposed)
            {
                return;
            }

            if (topic == null)
            {
                return;
            }

            try
            {
                Log.Info("Disconnect Data - ClientId:{0} Service:{1} Topic:{2} Item:{3}", ClientId, topic.Service, topic.Topic, topic.Item);

                // Unsubscribe is skipped while disconnected; otherwise a new SubscriberSlim built
                // from the topic's service, topic, item and AdviseCallback identifies what to
                // remove.
                if (SpcSlim.ConnectionStatus != SpcConnectionStatus.Disconnected)
                {
                    SpcSlim.Unsubscribe(new SubscriberSlim(topic.Service, topic.Topic, topic.Item, new AdviseCallback(topic.AdviseCallback)));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
        }

        public static void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            // The flag is set before cleanup, so other entry points already return early while the
            // timer and client are released. Nothing ever resets it.
            IsDisposed = true;

            try
            {
                if (Timer != null)
                {
                    // A freshly constructed delegate can unhook the handler because delegates to
                    // the same static method compare equal.
                    Timer.Elapsed -= new System.Timers.ElapsedEventHandler(Reconnect);
                    Timer.AutoReset = false;
                    Timer.Stop();
                    Timer.Dispose();
                    Timer = null;
                }

                if (SpcSlim != null)
                {
                    SpcSlim.Dispose();
                    // With the client set to null, TryStartSpc and StartSpc return early.
                    SpcSlim = null;
                }

                Log.Info("Dispose - ClientId:{0}", ClientId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
        }

        /// <summary>
        /// Handler for the timer's Elapsed event; the default arguments also allow a direct call
        /// with no arguments.
        /// </summary>
        public static void Reconnect(object sender = null, System.Timers.ElapsedEventArgs e = null)
        {
            TryStartSpc();
        }

        private static void TryStartSpc()
        {
            if (IsDisposed)
            {
                return;
            }

            if (Timer == null)
            {
                return;
            }

            if (SpcSlim == null)
            {
                return;
            }

            try
            {
                // The timer is stopped and its 20000 ms interval restored before deciding, so each
                // path below either leaves it stopped or restarts it on purpose.
                Timer.Stop();
                Timer.Interval = 20000;

                var lockWasTaken = false;
                var temp = SpcSlim;
                try
                {
                    // TryEnter does not wait for the lock, and the temp copy makes Exit release
                    // the same object that was locked even if SpcSlim is replaced in the meantime.
                    System.Threading.Monitor.TryEnter(temp, ref lockWasTaken);
                    // While the client is busy, the timer is restarted so another attempt runs in
                    // 20 seconds.
                    if (SpcSlim.IsBusy)
                    {
                        if (Timer != null)
                        {
                            Timer.Stop();
                            Timer.Start();
                        }
                        return;
                    }

                    if (SpcSlim.ConnectionStatus == SpcConnectionStatus.Connected)
                    {
                        if (Timer != null)
                        {
                            Timer.Stop();
                        }
                        return;
                    }

                    // Any status other than Connected or Disconnected leaves the timer stopped,
                    // and no retry is scheduled.
                    if (SpcSlim.ConnectionStatus != SpcConnectionStatus.Disconnected)
                    {
                        return;
                    }

                    // Success stops retrying, while failure re-arms the one-shot timer so
                    // Reconnect runs again after 20 seconds.
                    if (StartSpc())
                    {
                        if (Timer != null)
                        {
                            Timer.Stop();
                        }
                    }
                    else if (Timer != null)
                    {
                        Timer.Start();
                    }
                }
                finally
                {
                    if (lockWasTaken) System.Threading.Monitor.Exit(temp);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
        }

        private static bool StartSpc()
        {
            // When Service.CheckSpcExists reports false, the start counts as failed and the caller
            // re-arms the timer.
            if (!Service.CheckSpcExists())
            {
                return false;
            }

            if (SpcSlim == null)
            {
                return false;
            }

            // The result of Start with this process's ClientId decides whether TryStartSpc keeps
            // retrying.
            return SpcSlim.Start(ClientId);
        }
    }
}
