/*
 * Links one Excel observable subscription to a ContributorBusiness request for a single symbol and
 * field set. Subscribe stores the observer, hooks the static BcLink connection event and sends the
 * first request. Replies come back through Callback, which forwards a string to the observer only
 * when it differs from the last one sent. A connection change clears cached data and the pending
 * request, pushes a status text, then resends. Dispose releases the business object, unhooks the
 * event and unsubscribes the key from the monitor when one exists.
 */
using AESpcNET;
using Broadcast.AddIn;
using Broadcast.AddIn.Business;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Integration;
using ExcelDna.Integration;
using System;

namespace Broadcast.AddIn.Contributor
{
	public class BcLinkSubscriber : ObservableSubscriber
	{
		private IExcelObserver observer;

		private SubscriberType type;

		private object[] values;

		/// <summary>
		/// Starts empty, so the first non-empty payload always reaches the observer.
		/// </summary>
		private string LastData = string.Empty;

		public SubscriberType Type
		{
			get
			{
				return this.type;
			}
			set
			{
				this.type = value;
			}
		}

		public ContributorBusiness Business
		{
			get;
			private set;
		}

		public IExcelObserver Observer
		{
			get
			{
				return this.observer;
			}
			private set
			{
				this.observer = value;
			}
		}

		public string Symbol
		{
			get;
			private set;
		}

		public object[] Fields
		{
			get;
			private set;
		}

		public object[] Values
		{
			get
			{
				return this.values;
			}
			set
			{
				this.values = value;
			}
		}

		public BcLinkSubscriber(string key, string symbol, object[] fields)
		{
			base.Key = key;
			this.Symbol = symbol;
			this.Fields = fields;
			// The business object reports results through Callback, which is how data reaches the
			// observer.
			this.Business = new ContributorBusiness(symbol, fields, new ContributorCallback(this.Callback));
			this.Type = SubscriberType.OnFirstRequest;
		}

		public override IDisposable Subscribe(IExcelObserver observer)
		{
			try
			{
				this.Observer = observer;
				// ClearReferences removes this handler with a new delegate for the same method and
				// target, which matches this one.
				BcLink.ConnectionChanged += new ConnectionChangedHandler(this.ConnectionChanged);
				this.SendInternal();
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
			// Returned even when setup throws, so the caller can still dispose it.
			return this;
		}

		public void SendAsync(bool ignoreRules = false)
		{
			try
			{
				this.SendInternal(ignoreRules);
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		public void Update()
		{
			try
			{
				// While a snapshot exists for the symbol, no request is sent.
				if (SnapshotManager.HasSnapshot(this.Symbol))
				{
					return;
				}
				this.SendInternal();
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		public virtual void Callback(string data)
		{
			if (this.Observer == null)
			{
				return;
			}
			try
			{
				// Repeated payloads are dropped; for example, a second identical string is ignored
				// unless LastData was reset first.
				if (this.LastData != data)
				{
					this.LastData = data;
					// After the first delivery, Type stays OnNext.
					this.Type = SubscriberType.OnNext;
					this.Observer.OnNext(data);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		public void ClearReferences()
		{
			if (this.Business != null)
			{
				this.Business.Dispose();
				this.Business = null;
			}
			BcLink.ConnectionChanged -= new ConnectionChangedHandler(this.ConnectionChanged);
			this.Fields = null;
			this.Values = null;
		}

		public override void Dispose()
		{
			try
			{
				this.ClearReferences();
				if (BcLinkFunctions.Monitor != null)
				{
					BcLinkFunctions.Monitor.Unsubscribe(base.Key);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		public override void Connect(BoolResponseCallback connectionCallback = null)
		{
		}

		public override void Disconnect()
		{
		}

		private void ConnectionChanged(BcLinkConnectionStatus connection)
		{
			try
			{
				BcLinkData.Clear(this.Symbol, this.Fields);
				if (this.Business != null)
				{
					this.Business.ClearRequest();
				}
				if (connection == BcLinkConnectionStatus.Connected)
				{
					// LastData is reset so the status text reaches the observer even when it
					// equals the previous one.
					this.LastData = string.Empty;
					this.Callback("Sin datos.");
				}
				else if (connection == BcLinkConnectionStatus.Disconnected)
				{
					this.LastData = string.Empty;
					this.Callback("Desconectado.");
				}
				else if (connection == BcLinkConnectionStatus.DisconnectionError || connection == BcLinkConnectionStatus.ConnectionWait)
				{
					this.LastData = string.Empty;
					this.Callback(BroadcastError.Connection);
				}
				// Passes true, so the resend ignores the send rules.
				this.SendInternal(true);
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		private void SendInternal(bool ignoreRules = false)
		{
			// Business is null after ClearReferences, so sends after disposal do nothing.
			if (this.Business == null)
			{
				return;
			}
			this.Business.SendAsync(this.Values, ignoreRules);
		}
	}
}
