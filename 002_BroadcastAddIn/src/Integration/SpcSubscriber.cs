/*
 * Streams a real-time value from an SPC server into an Excel cell through an observer. Subscribe
 * stores the cell's observer and registers the subscriber with the shared SpcAsync service, and
 * Connect later checks the client's state and the symbol's permission before opening a stream for
 * the item. Values from both advise and request callbacks go through Notify, which formats them
 * for Field and drops repeats before pushing them to the cell. LastText holds the last pushed text
 * for that comparison, and Initialized stops a second Connect from opening a second stream until
 * Disconnect resets it.
 */
using System;
using AESpcNET;
using Broadcast.AddIn.Business;
using Broadcast.AddIn.Common;
using Broadcast.AddIn.Controls;
using ExcelDna.Integration;

namespace Broadcast.AddIn.Integration
{
    public class SpcSubscriber : ObservableSubscriber
    {
        public SpcSubscriber(string item, string symbol, string field)
        {
            LastText = string.Empty;
            Service = Properties.Resources.Streaming;
            Topic = Properties.Resources.Topic;
            Item = item;
            // LastText is assigned above so that its current value is part of the encoded key.
            Key = ContentHelper.EncodeString(new[] { item, Properties.Resources.Topic, LastText }, '|', ':');
            Symbol = symbol;
            Field = field;
            Initialized = false;
        }

        public string Symbol { get; protected set; }

        public string Field { get; protected set; }

        private IExcelObserver Observer { get; set; }

        #region Implementation of IObserable

        public override IDisposable Subscribe(IExcelObserver observer)
        {
            try
            {
                // The observer must be stored before registering, because Notify and Clear do
                // nothing while it is null.
                Observer = observer;

                Log.Info(FormulaBuilder.Evaluate(157.ToStaticString(), typeof (DataSetBusiness)), Key);

                Broadcast.AddIn.Service.SpcAsync.Subscribe(this);
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }

            // Exceptions are logged rather than thrown, so the caller gets this subscriber back
            // even if registration failed.
            return this;
        }

        public override void Connect(BoolResponseCallback connectionCallback = null)
        {
            Log.Verbose(119.ToStaticString(), new object[] { Key });

            // When there is no client, or it is busy or disconnected, the cell gets a connection
            // error and Initialized stays unchanged, so a later Connect can still try again.
            if (SpCli == null || SpCli.IsBusy || SpCli.ConnectionStatus == SpcConnectionStatus.Disconnected)
            {
                Log.Verbose(@"Not connecting to SPC server for key: {0}", Key, BroadcastError.Connection);

                Notify(BroadcastError.Connection);

                return;
            }

            Log.Verbose(152.ToStaticString(), Key, Initialized);

            if (Initialized)
            {
                Log.Verbose(150.ToStaticString(), Key);
                return;
            }

            // The flag is set before the permission check, so a subscriber rejected for
            // entitlement is not retried by later Connect calls.
            Initialized = true;

            QuoteServiceLevel level;
            // If no permission can be read, the code goes on to connect; only an explicit
            // NotAuthorised level stops it.
            if (SpCli.TryGetPermission(Symbol, out level))
            {
                switch (level)
                {
                    case QuoteServiceLevel.NotAuthorised:
                        Log.Verbose(153.ToStaticString(), Key);
                        Notify(ContributorBaseBusiness.GetErrorString(BroadcastError.Entitlement));
                        // The callback gets true here even though no stream was opened, and
                        // Dispose then unregisters the subscriber from SpcAsync.
                        if (connectionCallback != null)
                            connectionCallback(true);
                        Dispose();
                        return;
                }
            }

            Log.Verbose(118.ToStaticString(), Key);

            // Blanks the cell before the new stream delivers its first value.
            Clear();

            Log.Verbose(@"Connecting to SPC server for key: {0}", Key);

            // The status lambda updates the cell first through StatusCallback and then tells the
            // caller whether the server accepted the request.
            SpCli.Connect(Service, Topic, Item, AdviseCallback, RequestCallback, status =>
            {
                StatusCallback(status);
                if (connectionCallback != null)
                    connectionCallback(status);
            });
        }

        public override void Disconnect()
        {
            if (SpCli == null)
                return;

            // Resetting the flag lets a later Connect open the stream again.
            Initialized = false;

            SpCli.Disconnect(Service, Topic, Item, AdviseCallback);

            Log.Verbose(FormulaBuilder.Evaluate(156.ToStaticString(), typeof (Controls.DataGridVirtual)), Key);
        }

        #endregion

        public void StatusCallback(bool accepted)
        {
            try
            {
                if (!accepted)
                {
                    Notify(BroadcastError.Connection);

                    Log.Warning(@"Service status callback not accepted", new object[0]);
                }

                Log.Verbose(FormulaBuilder.Evaluate(155.ToStaticString(), typeof (DataSetBusiness)), Key, accepted);
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
        }

        public void Clear()
        {
            try
            {
                if (SpCli != null
                    && Observer != null)
                {
                    Observer.OnNext(string.Empty);
                    // Resetting LastText means the next non-empty value is always pushed, even if
                    // it equals the value shown before clearing.
                    LastText = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
        }

        public void Notify(object data)
        {
            try
            {
                if (Broadcast.AddIn.Service.SpcAsync == null)
                    return;
                if (data == null)
                    return;
                if (Observer == null)
                    return;

                data = Broadcast.AddIn.Service.SpcAsync.FormatRealTimeData(Field, data);

                string text = data != null ? data.ToString() : string.Empty;
                // An empty value is pushed only when the cell currently shows an error, so it
                // replaces that error. Otherwise the last value stays. A non-empty value equal to
                // LastText, for example "10.5" after "10.5", is skipped.
                if (string.IsNullOrEmpty(text))
                {
                    if (!XLApp.IsError(LastText))
                        return;
                }
                else if (text == LastText)
                    return;

                Observer.OnNext(data);

                Log.Verbose(FormulaBuilder.Evaluate(3.ToStaticString(), null), new object[] { Key, data });

                // LastText changes only after OnNext succeeds, so a value whose push threw is not
                // treated as already shown.
                LastText = text;
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
        }

        public void RequestCallback(string data)
        {
            try
            {
                Notify(data);

                Log.Verbose(116.ToStaticString(), Key, data);
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
        }

        public override void Dispose()
        {
            try
            {
                if (Broadcast.AddIn.Service.SpcAsync == null)
                    return;

                Broadcast.AddIn.Service.SpcAsync.Unsubscribe(this);

                Log.Verbose(FormulaBuilder.Evaluate(158.ToStaticString(), null), Key);
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
        }

        /// <summary>
        /// The service, topic and item arguments are ignored, because the subscriber already serves
        /// one item.
        /// </summary>
        public void AdviseCallback(string service, string topic, string item, string data)
        {
            try
            {
                Notify(data);

                Log.Verbose(151.ToStaticString(), Key, data);
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
        }
    }
}
