/*
 * Keeps a set of RTD item subscriptions and drives them over a single simple-protocol client,
 * tracking that client's lifecycle in ConnectionStatus. Start creates the client in the SpcCreated
 * state. Subscriptions are stored whatever the state, but an advise is only started when the
 * client is neither busy nor Disconnected; otherwise the caller's callback gets
 * BroadcastError.Connection. When the client reports it is connected, every stored subscription is
 * advised again. When it reports a drop, advises are stopped, the client is disposed on a
 * background task and BroadcastRtdManager is asked to reconnect; Dispose likewise stops all
 * advises and then releases the client on a background task.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AESpcNET;
using Broadcast.AddIn.Rtd;

namespace Broadcast.AddIn.Integration {
    internal sealed class SimpleProtocolSlim : IDisposable {
        /// <summary>
        /// Statuses in which the client is being created or torn down; while IsBusy matches one of
        /// them, Subscribe reports a connection error instead of advising.
        /// </summary>
        private static readonly SpcConnectionStatus[] BusyConnectionStatus = {
                                                                                 SpcConnectionStatus.SpcDisconnecting,
                                                                                 SpcConnectionStatus.SpcCreated,
                                                                                 SpcConnectionStatus.Disposing
                                                                             };

        /// <summary>
        /// Moves from SpcCreated to Connected on the first connect event, to SpcDisconnecting on a
        /// drop, to Disposing in Dispose, and back to Disconnected once the client is released; it
        /// is written from callback and background-task threads without locking.
        /// </summary>
        private SpcConnectionStatus _connectionStatus;

        /// <summary>
        /// Null before Start and after DisposeInternal or DisconnectInternal; most methods return
        /// early while it is null.
        /// </summary>
        private ISimpleProtocolClient _spConnection;

        /// <summary>
        /// Entries stay here when advises are stopped on a drop, so ConnectAllAdvise can start them
        /// again.
        /// </summary>
        private readonly ConcurrentDictionary<string, SubscriberSlim> _subscribers;

        public SimpleProtocolSlim() {
            _connectionStatus = SpcConnectionStatus.Disconnected;
            _subscribers = new ConcurrentDictionary<string, SubscriberSlim>();
        }

        public bool IsBusy {
            get { return BusyConnectionStatus.Contains(ConnectionStatus); }
        }

        public SpcConnectionStatus ConnectionStatus {
            get { return _connectionStatus; }
            set { _connectionStatus = value; }
        }

        /// <summary>
        /// Set only by DisposeInternal, which runs on a background task, so between Dispose and
        /// that task the instance is not yet disposed but its status is Disposing.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <param name="clientId"> Unique client identifier for the Broadcast Server </param>
        public bool Start(string clientId) {
            var ret = true;

            if (IsDisposed) return false;

            Log.Info("BroadcastRTD: trying SPC start (ClientId={0})", clientId);

            try {
                // SpcCallback receives status events from here on; the client starts in SpcCreated
                // and only becomes Connected once an SPC_CONNECTED event arrives.
                _spConnection = new SimpleProtocolClient(clientId, SpcCallback);

                if (_spConnection == null) {
                    Log.Warning("Could not create SPC named '{0}'. RTD functionality won`t work", clientId);
                    return false;
                }

                ConnectionStatus = SpcConnectionStatus.SpcCreated;

            } catch (Exception e) {
                ret = false;

                // An error whose message contains the LangPTBR.cont text is logged as a warning
                // with the client id and message; an empty message or any other error goes to
                // Log.Error, and Start returns false either way.
                if (String.IsNullOrWhiteSpace(e.Message) || e.Message.IndexOf(LangPTBR.cont, StringComparison.OrdinalIgnoreCase) <= -1) Log.Error(e, false);
                else Log.Warning("BroadcastRTD could not create SPC named '{0}'. Full error description:{1}", clientId, e.Message);
            }

            return ret;
        }

        public void Dispose() {
            if (IsDisposed) return;

            ConnectionStatus = SpcConnectionStatus.Disposing;

            try {
                // Advises are stopped synchronously while the client still exists; the method's
                // own catch keeps a failure from skipping the queued DisposeInternal below.
                UnsubscribeAllItens();
                Log.Info("BroadcastRTD: canceling all SPC advises");
                // The client is released on a background task, so Dispose returns before
                // IsDisposed turns true.
                Task.Factory.StartNew(DisposeInternal);
            } catch (Exception e) {
                Log.Error(e, false);
            }
        }

        public void Subscribe(string service, string topic, string item, AdviseCallback adviseCallback, BoolResponseCallback statusCallback = null) {
            if (IsDisposed) return;
            if (_subscribers == null) return;

            // A blank part gets a Syntax error through the callback and nothing is stored.
            if (String.IsNullOrWhiteSpace(service) || String.IsNullOrWhiteSpace(topic) || String.IsNullOrWhiteSpace(item)) {
                if (adviseCallback != null) adviseCallback(service, topic, item, BroadcastError.Syntax);
                return;
            }

            var subscriber = new SubscriberSlim(service, topic, item, adviseCallback);
            // On a duplicate key the stored subscriber is kept, and the advise below is still
            // attempted with the new callback.
            var added = _subscribers.TryAdd(subscriber.Key, subscriber);

            if (!added) {
                Log.Warning("Could not subscribe {0}", service, topic, item, subscriber.ToString());
            }

            // The subscriber is already stored, so a request refused here is advised later by
            // ConnectAllAdvise when SPC_CONNECTED arrives; for example, subscribing right after
            // Start finds SpcCreated, which counts as busy.
            if (_spConnection == null || IsBusy || ConnectionStatus == SpcConnectionStatus.Disconnected) {
                if (adviseCallback != null) adviseCallback(service, topic, item, BroadcastError.Connection);
                return;
            }

            Connect(service, topic, item, adviseCallback, statusCallback);
        }

        public void Unsubscribe(SubscriberSlim subscriber) {
            if (IsDisposed) return;
            if (_spConnection == null) return;
            if (_subscribers == null) return;
            if (_subscribers.Count <= 0) return;

            // StopAdvise is called with the same callback that was used to start the advise, and
            // only then is the entry dropped from the map. A subscriber built anew has a key of its
            // own, so the stored entry is found by its link and callback.
            _spConnection.StopAdvise(subscriber.Service, subscriber.Topic, subscriber.Item, subscriber.AdviseCallback);
       
            // Entries are matched by every field and by delegate equality, and each match is
            // removed.
            foreach (var stored in _subscribers.Values)
                if (stored.Service == subscriber.Service && stored.Topic == subscriber.Topic && stored.Item == subscriber.Item && stored.AdviseCallback == subscriber.AdviseCallback)
                    _subscribers.TryRemove(stored.Key, out _);
        }

        public void Connect(string service, string topic, string item, AdviseCallback adviseCallback, BoolResponseCallback statusCallback = null) {
            if (IsDisposed) return;
            if (_spConnection == null) return;

            _spConnection.StartAdvise(service, topic, item, adviseCallback, statusCallback);
            // The one-off Request delivers the current value through the same callback, so the
            // caller does not wait for the next pushed change.
            _spConnection.Request(service, topic, item, data => { if (adviseCallback != null) adviseCallback(service, topic, item, data); }); // ativa a cÃ©lula (update)
        }

        public void Disconnect(string service, string topic, string item, AdviseCallback adviseCallback) {
            if (IsDisposed) return;
            if (_spConnection == null) return;

            _spConnection.StopAdvise(service, topic, item, adviseCallback);
        }

        private void DisposeInternal() {
            if (IsDisposed) return;

            // Set before teardown so the guards in the other methods, SpcCallback included, stop
            // acting while the client is being released.
            IsDisposed = true;

            try {
                if (_spConnection != null) {
                    _spConnection.Dispose();
                    GC.SuppressFinalize(_spConnection);
                    _spConnection = null;
                    GC.Collect();

                    Log.Info("BroadcastRTD: dispising SPC");
                }
            } catch (Exception e) {
                Log.Error(e, false);
            }

            // Reached even when disposing the client throws.
            ConnectionStatus = SpcConnectionStatus.Disconnected;
        }

        private void SpcCallback(ISimpleProtocolClient spCli, SPConnectionStatus connectionStatus, string message) {
            if (IsDisposed) return;

            Log.Info(String.Format("BroadcastRTD: INTELLIGENT SPC status changed (connectionStatus={0}, message={1})", connectionStatus, message));

            // Only connect and disconnect events change state; shutting-down, ready and unknown
            // events are just logged.
            switch (connectionStatus) {
                case SPConnectionStatus.SPC_CONNECTED:
                    Log.Info("BroadcastRTD: INTELLIGENT SPC connected Succesfull");
                    SpcConnected();
                    break;

                case SPConnectionStatus.SPC_DISCONNECTED:
                    Log.Info("BroadcastRTD: INTELLIGENT SPC disconnected Succesfull");
                    SpcDisconnected();
                    break;

                case SPConnectionStatus.SPC_SHUTTING_DOWN:
                    Log.Info("BroadcastRTD: INTELLIGENT SPC disposed");
                    break;

                case SPConnectionStatus.SPC_READY:
                    Log.Info("BroadcastRTD: INTELLIGENT SPC ready to receive calls");
                    break;
                case SPConnectionStatus.SPC_UNKNOWN:
                    Log.Info(LangPTBR.N1226551005);
                    break;
            }
        }

        private void SpcConnected() {
            if (IsDisposed) return;

            // Acts only on the first connect after Start: a repeated SPC_CONNECTED while already
            // Connected, or one arriving during a drop or disposal, does nothing.
            if (ConnectionStatus != SpcConnectionStatus.SpcCreated) return;

            Log.Info("BroadcastRTD: SPC reconnected. Reconnecting all advises...");
            ConnectionStatus = SpcConnectionStatus.Connected;
            ConnectAllAdvise();
            Log.Info("BroadcastRTD has reconnected all itens");
        }

        private void SpcDisconnected() {
            if (IsDisposed) return;

            // A drop reported while disposing, or while an earlier drop is still being handled, is
            // ignored, so the teardown runs once per drop.
            if (ConnectionStatus == SpcConnectionStatus.Disposing) {
                Log.Info("BroadcastRTD: SPC is disposing.");
                return;
            }

            if (ConnectionStatus == SpcConnectionStatus.SpcDisconnecting) {
                Log.Info("BroadcastRTD: SPC is manually disconnecting.");
                return;
            }

            // From SpcCreated the status is left as it is until DisconnectInternal sets
            // Disconnected.
            if (ConnectionStatus == SpcConnectionStatus.Connected) {
                ConnectionStatus = SpcConnectionStatus.SpcDisconnecting;
            }

            Task.Factory.StartNew(DisconnectInternal);

            // Called right after the teardown is queued, without waiting for it to finish.
            BroadcastRtdManager.Reconnect(null, null);
        }

        private void DisconnectInternal() {
            try {
                // Advises are stopped before the client is disposed, because DisconnectAllAdvise
                // returns early once the client is null; the map entries are kept.
                DisconnectAllAdvise();

                if (_spConnection != null) {
                    _spConnection.Dispose();
                    GC.SuppressFinalize(_spConnection);
                    _spConnection = null;
                }
            } catch (Exception e) {
                Log.Error(e,false);
            }
            // Set even when stopping advises or disposing the client throws.
            ConnectionStatus = SpcConnectionStatus.Disconnected;
        }

        private void ConnectAllAdvise() {
            if (IsDisposed) return;
            if (_spConnection == null) return;
            if (_subscribers == null) return;

            foreach (var subscriber in _subscribers.Values) {
                // The original statusCallback is not stored, so advises started again here have
                // none.
                Connect(subscriber.Service, subscriber.Topic, subscriber.Item, subscriber.AdviseCallback);
            }
        }

        private void DisconnectAllAdvise() {
            if (IsDisposed) return;
            if (_spConnection == null) return;
            if (_subscribers == null) return;

            foreach (var subscriber in _subscribers.Values) {
                // Only the advise is stopped; the entry remains in the map.
                Disconnect(subscriber.Service, subscriber.Topic, subscriber.Item, subscriber.AdviseCallback);
            }
        }

        private void UnsubscribeAllItens() {
            if (IsDisposed) return;
            if (_spConnection == null) return;
            if (_subscribers == null) return;

            try {
                DisconnectAllAdvise();
            } catch (Exception e) {
                Log.Error(e, false);
            }
        }
    }
}
