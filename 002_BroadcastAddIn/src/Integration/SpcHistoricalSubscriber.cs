/*
 * Feeds historical data for one entity to an Excel-DNA observer. Subscribe stores the observer and
 * registers with the shared client, and Connect sends a request through HistoricalBusiness whose
 * reply callback pushes the data to the observer. A static counter shared by every instance tracks
 * requests awaiting a reply. Past MaxRequest, the connection callback waits for the reply instead
 * of being invoked at once. Dispose unregisters from the client.
 */
using System;
using System.Threading;
using AESpcNET;
using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Business;
using ExcelDna.Integration;

namespace Broadcast.AddIn.Integration {
	public class SpcHistoricalSubscriber : ObservableSubscriber {
		public static int MaxRequest = 1000;
		/// <summary>
		/// Incremented before each request and decremented in its reply callback; ClearRequest
		/// resets it to zero.
		/// </summary>
		public static int RequestCount = 0;

		private IExcelObserver _observer;
		public HistoricalEntity Entity { get; set; }

		public SpcHistoricalSubscriber(HistoricalEntity entity) {
			Service = typeof(HistoricalEntity).Name;
			Topic = "Unit";
			Entity = entity;
			Key = entity.ObserverKey;
		}

		public override IDisposable Subscribe(IExcelObserver observer) {
			try {
				_observer = observer;
				Log.Info("subscriber", Service, Topic, Entity.ObserverKey);
				SpCli.Subscribe(this);
			} catch (Exception ex) { Log.Error(ex); }
			return this;
		}

		public override void Connect(BoolResponseCallback connectionCallback = null) {
			try {
				if (SpCli == null) {
					Notify(BroadcastError.Connection);
					return;
				}
				if (SpCli.IsBusy) {
					// A busy client still falls through and sends the request; only a
					// disconnected one returns early, left for the reconnect to request again.
					Notify(string.Empty);
				} else if (SpCli.ConnectionStatus == SpcConnectionStatus.Disconnected) {
					if (connectionCallback != null) {
						ConnectionAsyncCallFactory.Invoke(connectionCallback, true);
					}
					return;
				}

				// Read before the increment: with MaxRequest 1000, a count of 1001 sets the limit
				// and 1000 does not.
				var requestLimit = RequestCount > MaxRequest;
				Log.Info("Historical Request {0}", RequestCount);
				Interlocked.Increment(ref RequestCount);
				HistoricalBusiness.Instance.Request(Entity, data => {
					Interlocked.Decrement(ref RequestCount);
					Notify(data);
					// Left false after a value that IsRetryError flags, and true otherwise.
					Initialized = !BroadcastError.IsRetryError(data);
					if (requestLimit && connectionCallback != null) { connectionCallback(true); }
				});
				if (!requestLimit && connectionCallback != null) {
					ConnectionAsyncCallFactory.Invoke(connectionCallback, true);
				}
			} catch (Exception ex) {
				Log.Error(ex);
				Notify(BroadcastError.Error);
			}
		}

		public static void ClearRequest() {
			Interlocked.Exchange(ref RequestCount, 0);
		}

		public override void Disconnect() {
		}

		public override void Dispose() {
			try {
				if (SpCli != null) SpCli.Unsubscribe(this);
			} catch (Exception ex) { Log.Error(ex); }
		}

		public void Notify(object data) {
			// Data sent before Subscribe stores an observer is dropped.
			if (_observer == null) { return; }
			try {
				_observer.OnNext(data);
			} catch (Exception ex) { Log.Error(ex); }
		}
	}
}
