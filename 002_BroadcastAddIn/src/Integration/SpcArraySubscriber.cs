/*
 * Streams live values for one symbol and a delimited list of fields into a single array that is
 * pushed to an Excel observer. The constructor splits the field list once and maps each distinct
 * item name to the array positions that show it. Subscribe stores the observer and registers with
 * SpCli, and Connect then opens one link per distinct item. Each advise update rewrites that
 * item's positions and republishes the whole array. Notify fills every position with a single
 * value such as an error.
 */
using AESpcNET;
using Broadcast.AddIn.Contributor;
using Broadcast.AddIn.Properties;
using ExcelDna.Integration;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Broadcast.AddIn.Integration
{
    public class SpcArraySubscriber : ObservableSubscriber
    {
        #region Properties

        IExcelObserver _observer;
        /// <summary>
        /// Maps each formatted item name to the array positions it feeds; a field listed twice
        /// shares one entry with two indexes.
        /// </summary>
        Dictionary<string, List<int>> _itens;

        public string Symbol { get; protected set; }
        public string Fields { get; protected set; }

        /// <summary>
        /// Returns a snapshot of the keys, so callers loop over a copy rather than the live
        /// dictionary.
        /// </summary>
        public IEnumerable<string> Itens => _itens.Keys.ToArray();
        #endregion

        #region Constructors

        public SpcArraySubscriber(string key, string symbol, string fields)
        {
            Service = Resources.Service;
            Topic = Resources.BcLink;
            Key = key;

            Fields = fields;
            Symbol = symbol;

            // Must run after Symbol and Fields are set, since it reads both.
            Initialize();
        }
        #endregion


        public override IDisposable Subscribe(IExcelObserver observer)
        {
            try
            {
                _observer = observer;
                Log.Info("Subscribing RTD... \n Service: [{0}] \n Topic: [{1}] \n Key: [{2}]",
                Service, Topic, Key);
                SpCli.Subscribe(this);
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }

            return this;
        }

        public override void Connect(BoolResponseCallback connectionCallback = null)
        {
            BoolResponseCallback cb = null;

            // A missing, busy or disconnected client puts the connection error in every cell
            // instead of connecting.
            if (SpCli == null || SpCli.IsBusy || SpCli.ConnectionStatus == SpcConnectionStatus.Disconnected)
            {
                Notify(BroadcastError.Connection);
                return;
            }

            // The Initialized flag stops repeated calls from opening duplicate links; Disconnect
            // clears it.
            if (!Initialized)
            {
                Initialized = true;
                // The status callback is built once, on the first item, and shared by every link,
                // so connectionCallback can fire once per item.
                foreach (var item in Itens)
                    SpCli.Connect(Service, Topic, item, AdviseCallback, cb ?? (cb = (status) =>
                    {
                        StatusCallback(status);
                        if (connectionCallback != null) connectionCallback(status);
                    }));
            }
        }

        public override void Disconnect()
        {
            if (SpCli == null)
                return;
            
            Initialized = false;
            foreach (object item in Itens)
                SpCli.Disconnect(Service, Topic, (string)item, AdviseCallback);
        }

        #region Callbacks

        public void AdviseCallback(string service, string topic, string item, string data)
        {
            if (Broadcast.AddIn.Service.SpcAsync == null)
                return;
            
            object message = null;
            try
            {
                if (_itens.ContainsKey(item))
                {
                    // Takes the text after the first '.' as the field; with no '.', IndexOf gives
                    // -1, so the whole item is used.
                    var field = item.Substring(item.IndexOf('.') + 1);
                    message = Broadcast.AddIn.Service.SpcAsync.FormatRealTimeData(field, data);
                    object o = _itens[item];
                    // Locks on that item's index list while it writes the shared array.
                    lock (o)
                    {
                        foreach (int i in (o as List<int>))
                            _array[i] = message;
                    }
                    // The observer always receives the full array, not only the changed value.
                    _observer.OnNext(_array);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
        }

        public void StatusCallback(bool accepted)
        {
            try
            {
                if (!accepted)
                {
                    Notify(BroadcastError.Connection);
                    Log.Warning(Resources.ServerCallbackStatuSpcNotStarted);
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
            
        }
        
        #endregion

        public void Notify(object data)
        {
            try
            {
                for (var i = 0; i < _array.Length; i++)
                    _array[i] = data;
                // The observer gets the raw value here, while the array keeps it for later advise
                // pushes.
                _observer.OnNext(data);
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
                if (SpCli == null)
                {
                    return;
                    
                }
                SpCli.Unsubscribe(this);
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
        }
        private void Initialize()
        {
            try
            {
                var fields = Strings.Split(Fields, Broadcast.AddIn.Service.Delimiter);
                _array = new object[fields.Length];
                _itens = new Dictionary<string, List<int>>(fields.Length);

                var symbol = string.Empty;

                // If Fields splits into LAST, BID, LAST, then _array has 3 cells, the LAST item
                // maps to [0, 2] and BID to [1], so Connect opens two links.
                for (var i = 0; i < fields.Length; i++)
                {
                    var name = fields[i];
                    symbol = string.Format(Resources.BcLinkFormat, Symbol, name);

                    if (_itens.ContainsKey(symbol))
                    {
                        _itens[symbol].Add(i);
                        continue;
                    }
                    else
                        _itens.Add(symbol, new List<int> { i });
                }
            }
            catch (Exception ex)
            {
                // On failure the exception is only logged, so _itens or _array may be left unset.
                Log.Error(ex, false);
            }
        }
    }
}
