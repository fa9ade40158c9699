/*
 * Wraps one simple-protocol client and moves it through a chain of connection states. Start
 * creates the client with SpcCallback, and a connected report builds a PermissionManager. Its
 * callback builds a QuoteManager, whose callback loads server configuration; only then does the
 * status become Connected and the waiting subscribers get reconnected one by one. Every status
 * change goes through the ConnectionStatus setter, which logs it and raises ConnectionChanged.
 * Field lookup and formatting methods read the quote manager's field tables, and they fall back to
 * raw or empty values while the status is busy or Disconnected. Disconnecting, reconnecting and
 * disposing tear down subscribers, managers and client on background tasks.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;
using Broadcast.AddIn;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Properties;

using AESpcNET;


namespace Broadcast.AddIn.Integration
{

    /// <summary>
    /// Holds the client, the managers built from it and the subscriber registry. Status changes
    /// also come from background tasks started by disconnect and dispose, which is why the event
    /// accessors use compare-and-swap.
    /// </summary>
    public class SimpleProtocolAsync :
        IDisposable
    {
        /// <summary>
        /// Null before Start, and null again after DisconnectInternal or DisposeInternal dispose
        /// it. The request methods check it and silently do nothing when it is null.
        /// </summary>
        private ISimpleProtocolClient _spClient;
        /// <summary>
        /// Set only by QuoteManagerCallback and cleared on disconnect and dispose. Most field
        /// methods guard it through IsBusyOrDisconnected. ContainsQuoteFieldInfo, ParseToDouble and
        /// the private parsers read it without any check, so they require a loaded manager.
        /// </summary>
        private QuoteManager _quoteManager;
        /// <summary>
        /// Built in SpcConnected, replaced by the instance PermissionManagerCallback receives, and
        /// cleared on disconnect and dispose.
        /// </summary>
        private PermissionManager _permissionManager;
        /// <summary>
        /// Backing field; the constructor writes it directly, so the initial Disconnected status
        /// raises no ConnectionChanged.
        /// </summary>
        private SpcConnectionStatus _connectionStatus;

        public SpcConnectionStatus ConnectionStatus
        {
            get
            {
                return _connectionStatus;
            }
            private set
            {
                // Every assignment is logged and raised to ConnectionChanged handlers, even when
                // the value did not change. Handlers run synchronously on the assigning thread,
                // which may be a background task from DisconnectInternal or DisposeInternal.
                _connectionStatus = value;
                Log.Info("Broadcast.Connection.Status changed to '{0}'.", _connectionStatus);

                OnConnectionChanged(_connectionStatus);
            }
        }

        /// <summary>
        /// Set only inside DisposeInternal, which runs on a background task, so it can still read
        /// false for a short time after Dispose returns.
        /// </summary>
        public bool IsDisposed { get; private set; }

        private const string ClientId = "BroadcastAddIn";

        /// <summary>
        /// Keyed by ISubscriber.Key. Subscribe never replaces an entry, so a second subscriber with
        /// an existing key is not stored, though it is still connected.
        /// </summary>
        public readonly ConcurrentDictionary<string, ISubscriber> Subscribers;
        /// <summary>
        /// Created lazily with an initial capacity equal to the subscriber count at first use.
        /// ConnectAllAdvise clears and refills it, and ReconnectSubscribers drains it.
        /// </summary>
        protected Queue<ISubscriber> Queue
        {
            get { return _queue ?? (_queue = new Queue<ISubscriber>(Subscribers.Count)); }
        } private Queue<ISubscriber> _queue;

        internal PermissionManager PermissionManager
        {
            get { return _permissionManager; }
        }

        /// <summary>
        /// False whenever no quote manager is loaded, which covers the time before the connection
        /// sequence finishes and after any disconnect.
        /// </summary>
        public bool IsDynamicBCTab
        {
            get { return _quoteManager != null && _quoteManager.IsDynamicBCTab; }
        }

        /// <summary>
        /// The accessors swap the delegate with Interlocked.CompareExchange in a retry loop, so
        /// handlers added or removed from different threads at the same time are not lost.
        /// </summary>
        public event SpcConnectionChangedHandler ConnectionChanged
        {
            add
            {
                SpcConnectionChangedHandler received;
                do
                {
                    // Takes a snapshot of the list and builds the combined list. It publishes the
                    // result only if no other thread changed the field in the meantime; otherwise
                    // it loops with the new value.
                    received = _connectionChanged;
                    SpcConnectionChangedHandler expected = (SpcConnectionChangedHandler) Delegate.Combine(
                        received, value);
                    if (System.Threading.Interlocked.CompareExchange(
                            ref _connectionChanged, expected, received) == received)

                        break;
                } while (true);
            }
            remove
            {
                SpcConnectionChangedHandler received;
                do
                {
                    // Same retry loop as add. Removing a handler that is not in the list returns
                    // the list unchanged, so the exchange still succeeds.
                    received = _connectionChanged;
                    SpcConnectionChangedHandler expected = (SpcConnectionChangedHandler) Delegate.Remove(
                        received, value);
                    if (System.Threading.Interlocked.CompareExchange(
                            ref _connectionChanged, expected, received) == received)

                        break;
                } while (true);
            }
        }
        /// <summary>
        /// OnConnectionChanged reads this once per raise, so a handler removed during a raise may
        /// still be called that one time.
        /// </summary>
        private SpcConnectionChangedHandler _connectionChanged;

        public SimpleProtocolAsync()
        {
            _connectionStatus = SpcConnectionStatus.Disconnected;
            Subscribers = new ConcurrentDictionary<string, ISubscriber>();
        }

        /// <summary>
        /// Null before Start and after a disconnect or Dispose has disposed the client.
        /// </summary>
        public ISimpleProtocolClient GetInstance()
        {
            return _spClient;
        }

        /// <summary>
        /// Creates the client and moves the status to SpcCreated; the rest of the sequence runs
        /// from SpcCallback once the client reports SPC_CONNECTED. Returns false only when
        /// construction throws.
        /// </summary>
        public bool Start()
        {
            bool connected = true;
            Log.Info("Starting {0}", typeof(SpcHistoricalSubscriber));
            try
            {
                // SpcCallback receives the client's connection reports. SpcConnected acts only
                // while the status is SpcCreated, which is set just below.
                _spClient = new SimpleProtocolClient(ClientId, SpcCallback);

                if (_spClient == null)
                {
                    Log.Warning("OpenMarketplace Service Provider is missing. '{0}' cannot be created. Please register an add-in reference.", ClientId);
                    return false;
                }

                ConnectionStatus = SpcConnectionStatus.SpcCreated;
            }
            catch (Exception ex)
            {
                connected = false;
                // An exception whose message contains the saved-state text is logged as a warning,
                // and any other is logged as an error. In both cases Start returns false.
                if (!String.IsNullOrEmpty(ex.Message) &&
                    ex.Message.IndexOf("the saved state information is", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    Log.Warning("Error subscribing to Broadcast: " + ex.Message);
                }
                else
                {
                    Log.Error(ex, false);
                }
            }

            return connected;
        }

        /// <summary>
        /// Checks if the current user has permission on Broadcast for the specified symbol.
        /// </summary>
        public QuoteServiceLevel HasPermission(string symbol)
        {
            // Returns None instead of throwing when no quote manager is loaded. Unlike
            // TryGetPermission, this does not check the connection status.
            return _quoteManager == null
                ? QuoteServiceLevel.None
                : _quoteManager.HasPermission(symbol);
        }

        /// <summary>
        /// Tries to get current user permission on Broadcast for the specified symbol.
        /// </summary>
        public bool TryGetPermission(string symbol, out QuoteServiceLevel serviceLevel)
        {
            serviceLevel = default(QuoteServiceLevel);
            // Requires both a loaded quote manager and the Connected status; otherwise
            // serviceLevel stays at its default.
            if (_quoteManager == null || ConnectionStatus != SpcConnectionStatus.Connected)
                return false;

            serviceLevel = _quoteManager.HasPermission(symbol);
            // A None level counts as failure, although serviceLevel is still set to None.
            return serviceLevel != QuoteServiceLevel.None;
        }

        /// <summary>
        /// Parses the specified generic symbol to a symbol.
        /// </summary>
        public string ParseGenericSymbol(string genericSymbol)
        {
            // Without a quote manager the input comes back unchanged.
            return _quoteManager == null
                ? genericSymbol
                : _quoteManager.ParseGenericSymbol(genericSymbol);
        }


        public void Subscribe(ISubscriber subscriber)
        {
            // TryAdd keeps the first subscriber for a key, so a duplicate key only produces a
            // warning.
            if (!Subscribers.TryAdd(subscriber.Key, subscriber))
                Log.Warning("{0} already exists on Subscribers.", subscriber.Key);

            // Passes no completion callback, so this does not chain into other subscribers the way
            // ReconnectSubscribers does. Neither the client nor the status is checked before the
            // call.
            subscriber.Connect(null);
        }

        public void Unsubscribe(ISubscriber subscriber)
        {
            // Without a client nothing is disconnected or removed, so the subscriber stays
            // registered.
            if (_spClient == null)
                return;

            if (subscriber == null)
                return;

            // Disconnect runs before removal. TryRemove reuses the parameter as its out value,
            // which is not read afterwards.
            subscriber.Disconnect();
            Subscribers.TryRemove(subscriber.Key, out subscriber);
        }

        /// <summary>
        /// Start the "execute" request to Market Service.
        /// The response goes to specified callback.
        /// </summary>
        public void Execute(string service, string topic, string command, AESpcNET.TableResponseCallback TableCallback)
        {
            // Without a client the request is dropped without error, and the callback is never
            // called.
            if (_spClient == null)
                return;

            _spClient.Execute(service, topic, command, TableCallback);
        }

        public void Execute(string service, string topic, string command, AESpcNET.TextResponseCallback TextCallback)
        {
            if (_spClient == null)
                return;

            _spClient.Execute(service, topic, command, TextCallback);
        }

        /// <summary>
        /// Start the "request" request to Market Service.
        /// The response goes to specified callback.
        /// </summary>
        public void Request(string service, string topic, string item, AESpcNET.TextResponseCallback TextCallback)
        {
            // Same silent drop as Execute when no client exists.
            if (_spClient == null)
                return;
            
            _spClient.Request(service, topic, item, TextCallback);
        }

        public bool TryGetRelatedAETPField(string field, out QuoteFieldInfo result)
        {
            // Goes through the shared Service.SpcAsync instance rather than this object. Returns
            // true only when the field maps to at least one AETP field.
            result = Service.SpcAsync.GetQuoteFieldInfo(field);

            return result.AETPFields != null && result.AETPFields.Length > 0;
        }

        public QuoteFieldInfo GetQuoteFieldInfo(string field)
        {
            QuoteFieldInfo qFieldInfo = default(QuoteFieldInfo);

            // Returns the default value while busy, while disconnected or for an empty name. The
            // name is used as given, unlike IsValidField, which upper-cases it first.
            if (IsBusyOrDisconnected || String.IsNullOrEmpty(field))
                return qFieldInfo;

            _quoteManager.QuoteFields.TryGetValue(field, out qFieldInfo);

            return qFieldInfo;
        }

        public bool TryGetAETPFieldInfo(string aetpId, out List<QuoteFieldInfo> list)
        {
            list = null;
            // Short-circuits, so the AETP table is read only when connected and the id is
            // non-empty. list is null on every failure path.
            return !IsBusyOrDisconnected && !String.IsNullOrEmpty(aetpId) && _quoteManager.AETPFields.TryGetValue(aetpId, out list);
        }

        /// <summary>
        /// The column name of a quote field abbreviation, upper-cased like the field names a
        /// worksheet call asks for.
        /// </summary>
        public string GetAbbreviation(string field)
        {
            // Null and empty input is returned as is; ToUpper uses the current culture.
            return String.IsNullOrEmpty(field) ? field : field.ToUpper();
        }

        public bool IsValidField(string field)
        {
            if (!IsBusyOrDisconnected && !String.IsNullOrEmpty(field))
            {
                // Upper-cased with the current culture before the lookup, so "bid" and "BID" give
                // the same answer.
                field = field.ToUpper();

                return _quoteManager.QuoteFields.ContainsKey(field);
            }

            return false;
        }

        public bool ContainsQuoteFieldInfo(string fieldName)
        {
            // Requires a loaded quote manager, since neither the manager nor the status is checked
            // here.
            return _quoteManager.QuoteFields.ContainsKey(fieldName);
        }

        public bool TryGetQuoteFieldInfo(string fieldName, out QuoteFieldInfo quoteFieldInfo)
        {
            quoteFieldInfo = default(QuoteFieldInfo);
            // Checks only that a quote manager exists, not the status. It can therefore succeed
            // during the busy QuoteInitialized step, once the manager has been assigned.
            return !String.IsNullOrEmpty(fieldName) &&
                   _quoteManager != null &&
                   _quoteManager.QuoteFields.TryGetValue(fieldName, out quoteFieldInfo);
        }

        /// <summary>
        /// Turns one field of a historical content line into a cell value. It maps the field to its
        /// first AETP field, reads that entry's string from the line, and converts dates and
        /// currency. Every failure along the way gives an empty string.
        /// </summary>
        public object FormatHistoricalData(string field, ContentProxyLine cpLine)
        {
            if (IsBusyOrDisconnected)
                return String.Empty;

            if (String.IsNullOrEmpty(field))
                return String.Empty;

            QuoteFieldInfo quoteField;
            if (!_quoteManager.QuoteFields.TryGetValue(field, out quoteField))
                return String.Empty;

            if (quoteField.AETPFields == null || quoteField.AETPFields.Length <= 0)
                return String.Empty;

            // Only the first AETP field is used, even when a quote field maps to several. The cast
            // expects the line's entry to be a ContentProxyValue.
            var proxyValue = (ContentProxyValue) cpLine[quoteField.AETPFields[0]];
            if (proxyValue == null)
                return String.Empty;

            string value = proxyValue.ValueAsString;
            // Values XLApp rejects are returned as the raw string, without conversion.
            if (!XLApp.IsValid(value))
                return value;

            object formattedValue;

            // Only DateTime and UInt32 fields become Excel dates, both with the D format, and
            // Currency becomes a double; every other type keeps the string. FormatRealTimeData
            // instead also parses Double, UInt64 and the reserved type, and uses a time format for
            // UInt32.
            switch (quoteField.DataType)
            {
                case QuoteDataType.ariQuoteDataSmallString:
                    formattedValue = value;
                    break;
                case QuoteDataType.ariQuoteDataMediumString:
                    formattedValue = value;
                    break;
                case QuoteDataType.ariQuoteDataDouble:
                    formattedValue = value;
                    break;
                case QuoteDataType.ariQuoteDataDateTime:
                    formattedValue = DataParser.ToExcelDateTime(value, Resources.DateTime_Format_D);
                    break;
                case QuoteDataType.ariQuoteDataUInt32:
                    formattedValue = DataParser.ToExcelDateTime(value, Resources.DateTime_Format_D);
                    break;
                case QuoteDataType.ariQuoteDataUInt64:
                    formattedValue = value;
                    break;
                case QuoteDataType.ariQuoteDataReservedObject:
                    formattedValue = value;
                    break;
                case QuoteDataType.ariQuoteDataSingle:
                    formattedValue = value;
                    break;
                case QuoteDataType.ariQuoteDataCurrency:
                    formattedValue = DataParser.ToExcelDouble(value);
                    break;
                case QuoteDataType.ariQuoteDataBigString:
                    formattedValue = value;
                    break;
                default:
                    formattedValue = value;
                    break;
            }

            return formattedValue;
        }

        /// <summary>
        /// Returns data unchanged while busy or disconnected, for unknown fields, and for values
        /// XLApp rejects. The casts assume every raw value is a string; any other type throws
        /// InvalidCastException.
        /// </summary>
        public object FormatRealTimeData(string field, object data)
        {
            if (IsBusyOrDisconnected)
                return data;

            if (data == null)
                return data;

            if (!XLApp.IsValid(data))
                return data;

            object value = data;
            // An unknown field leaves data unchanged, including its original type.
            if (_quoteManager.QuoteFields.ContainsKey(field))
            {
                var quoteField = _quoteManager.QuoteFields[field];

                // Double goes through ParseToExcelDouble, which removes percent signs, and
                // Currency goes through ParseToExcelQuantity, which scales K, M and B suffixes.
                // The date-like types become OLE Automation date numbers. Each helper returns the
                // original string when parsing fails.
                switch (quoteField.DataType)
                {
                    case QuoteDataType.ariQuoteDataSmallString:
                        value = (string)value;
                        break;
                    case QuoteDataType.ariQuoteDataMediumString:
                        value = (string)value;
                        break;
                    case QuoteDataType.ariQuoteDataDouble:
                        value = ParseToExcelDouble((string)value);
                        break;
                    case QuoteDataType.ariQuoteDataDateTime:
                        value = ParseToExcelDateTime((string)value, Resources.DateTime_Format_D);
                        break;
                    case QuoteDataType.ariQuoteDataUInt32:
                        // UInt32 values are read as times with Time_Format. Inside
                        // ParseToExcelDateTime, an eight-character value without a colon is first
                        // tried as a D-format date.
                        value = ParseToExcelDateTime((string)value, Resources.Time_Format);
                        break;
                    case QuoteDataType.ariQuoteDataUInt64:
                        // Tried against the D format and then the S format; the first one that
                        // parses wins.
                        value = ParseToExcelDateTime((string)value, 
                            Resources.DateTime_Format_D, Resources.DateTime_Format_S);
                        break;
                    case QuoteDataType.ariQuoteDataReservedObject:
                        value = ParseToExcelDateTime((string)value, Resources.DateTime_Format_S);
                        break;
                    case QuoteDataType.ariQuoteDataSingle:
                        value = (string)value;
                        break;
                    case QuoteDataType.ariQuoteDataCurrency:
                        value = ParseToExcelQuantity((string)value);
                        break;
                    case QuoteDataType.ariQuoteDataBigString:
                        value = (string)value;
                        break;
                    default:
                        value = (string)value;
                        break;
                }
            }

            return value;
        }

        public object FormatAETPData(QuoteFieldInfo fieldInfo, object data)
        {
            // Checks only IsBusy, not Disconnected, so it still converts while disconnected. It
            // never reads the quote manager; it relies on the given field info and DataParser.
            if (IsBusy)
                return data;

            if (data == null)
                return data;

            if (!XLApp.IsValid(data))
                return data;

            object value = data;

            // Converts through DataParser directly and adds a Boolean case. Single, Currency and
            // the string types fall to the default case and stay strings.
            switch (fieldInfo.DataType)
            {
                case QuoteDataType.ariQuoteDataSmallString:
                    value = (string) data;
                    break;
                case QuoteDataType.ariQuoteDataMediumString:
                    value = (string) data;
                    break;
                case QuoteDataType.ariQuoteDataDouble:
                    value = DataParser.ToExcelDouble((string) data);
                    break;
                case QuoteDataType.ariQuoteDataDateTime:
                    value = DataParser.ToExcelDateTime((string) data, Resources.DateTime_Format_D);
                    break;
                case QuoteDataType.ariQuoteDataUInt32:
                    value = DataParser.ToExcelDateTime((string) data, Resources.Time_Format);
                    break;
                case QuoteDataType.ariQuoteDataUInt64:
                    value = DataParser.ToExcelDateTime((string) data, Resources.DateTime_Format_D);
                    break;
                case QuoteDataType.ariQuoteDataReservedObject:
                    value = DataParser.ToExcelDateTime((string) data, Resources.DateTime_Format_S);
                    break;
                case QuoteDataType.ariQuoteDataBoolean:
                    value = DataParser.ToBoolean((string) data);
                    break;
                default:
                    value = (string) data;
                    break;
            }

            return value;
        }

        #region IDisposable Members

        /// <summary>
        /// Teardown happens in two stages. Subscribers are disconnected and the managers dropped
        /// here, on the caller's thread. The client is then disposed on a background task that
        /// finally sets the status to Disconnected.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
                return;

            // Disposing is a busy status, so the field and format methods stop reading the quote
            // manager from this point, before it is nulled below.
            ConnectionStatus = SpcConnectionStatus.Disposing;

            UnsubscribeAllItens();

            _permissionManager = null;
            _quoteManager = null;

            // The task is not awaited, so Dispose returns before the client has been disposed.
            Task.Factory.StartNew(DisposeInternal);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Percent signs are stripped before parsing, so "12.5%" is parsed as "12.5"; for null or
        /// empty input, value stays 0. Requires a loaded quote manager, since none is checked.
        /// </summary>
        public bool ParseToDouble(string data, out double value)
        {
            value = 0;
            return !String.IsNullOrEmpty(data) &&
                   _quoteManager.TryParseToDouble(data.Replace(@"%", String.Empty), out value);
        }

        #endregion

        #region Public internal methods
        /// <summary>
        /// Starts an advise for the item and also sends a separate one-time request, whose reply
        /// goes to responseCallback rather than to the advise callback.
        /// </summary>
        public void Connect(string service, string topic, string item, AdviseCallback adviseCallback, TextResponseCallback responseCallback, BoolResponseCallback statusCallback = null)
        {
            if (_spClient == null)
                return;
            
            _spClient.StartAdvise(service, topic, item, adviseCallback, statusCallback);
            _spClient.Request(service, topic, item, responseCallback);
        }

        public void Connect(string service, string topic, string item, AdviseCallback adviseCallback, BoolResponseCallback statusCallback = null)
        {
            if (_spClient == null)
                return;

            _spClient.StartAdvise(service, topic, item, adviseCallback, statusCallback);

            // The one-time reply is forwarded to adviseCallback with the same service, topic and
            // item, so the caller handles the initial value and later updates in one place.
            _spClient.Request(service, topic, item,
                              (data) =>
                              {
                                  if (adviseCallback != null)
                                      adviseCallback(service, topic, item, data);
                              });
        }

        public void Disconnect(string service, string topic, string item, AdviseCallback adviseCallback)
        {
            if (_spClient == null)
                return;

            // Stops only the advise and passes no status callback.
            _spClient.StopAdvise(service, topic, item, adviseCallback, null);
        }

        /// <summary>
        /// Empty input gives an empty string. Otherwise it returns the parsed double on success, or
        /// the percent-stripped string on failure; "3.5%" is tried as "3.5".
        /// </summary>
        public object ParseToExcelDouble(string value)
        {
            if (String.IsNullOrEmpty(value))
                return String.Empty;

            value = value.Replace(@"%", String.Empty);

            double tmp;
            return _quoteManager.TryParseToDouble(value, out tmp)
                       ? (object) tmp
                       : value;
        }

        /// <summary>
        /// Reconnects subscribers one at a time. Any queue left from an earlier run is cleared,
        /// together with the historical subscriber's pending requests. Each subscriber not yet
        /// Initialized is then queued, and ReconnectSubscribers connects the next one only after
        /// the previous one's Connect calls back.
        /// </summary>
        public void ConnectAllAdvise()
        {
            if (_spClient == null)
                return;

            if (Subscribers == null)
                return;

            if (Queue.Count > 0)
            {
                SpcHistoricalSubscriber.ClearRequest();
                Queue.Clear();
            }

            Log.Info("Start all {0} ISubscriber.", Subscribers.Count);

            foreach (ISubscriber subscriber in Subscribers.Values.Where(s => !s.Initialized))
            {
                Log.Info("Start {0}.", subscriber.Key);
                Queue.Enqueue(subscriber);
            }

            ReconnectSubscribers(Queue);

            Log.Info("End start all ISubscriber.");
        }

        /// <summary>
        /// If a disconnect is not already under way, starts one on a background task.
        /// Service.Reconnect is called in both cases, even while the earlier disconnect may still
        /// be running.
        /// </summary>
        public void Reconnect()
        {
            if (ConnectionStatus != SpcConnectionStatus.SpcDisconnecting)
            {
                ConnectionStatus = SpcConnectionStatus.SpcDisconnecting;
                Task.Factory.StartNew(DisconnectInternal);
            }

            Service.Reconnect();
        }
        #endregion

        #region Internal methods

        internal QuoteManager GetQuoteManager()
        {
            return _quoteManager;
        }

        #endregion

        #region Private methods

        private void OnConnectionChanged(SpcConnectionStatus connectionStatus)
        {
            // Copying to a local means a concurrent remove cannot null the field between the check
            // and the call.
            var handler = _connectionChanged;
            if (handler == null)
                return;

            handler(connectionStatus);
        }

        /// <summary>
        /// First tries an eight-character value without a colon as a D-format date, using the
        /// current culture. Then it tries each given format through the quote manager. The first
        /// success is returned as an OLE Automation date number; otherwise the string comes back
        /// unchanged.
        /// </summary>
        private object ParseToExcelDateTime(string value, params string[] formats)
        {
            if (String.IsNullOrEmpty(value))
                return value;

            DateTime dateTime;

            if (value.Length == 8 && !value.Contains(":") &&
                DateTime.TryParseExact(value, Resources.DateTime_Format_D, null, DateTimeStyles.None, out dateTime))
                return dateTime.ToOADate();

            foreach (var format in formats)
                if (_quoteManager.TryParseToDateTime(value, format, out dateTime))
                    return dateTime.ToOADate();

            return value;
        }

        /// <summary>
        /// Removes percent signs, then scales by the first suffix found, checked in the order B, M,
        /// K; only upper-case letters count. For example, "2.5M" becomes 2.5 × 1000000 = 2500000 as
        /// a decimal. If parsing still fails, the string is returned without its suffix.
        /// </summary>
        private object ParseToExcelQuantity(string value)
        {
            if (String.IsNullOrEmpty(value))
                return value;

            value = value.Replace(@"%", String.Empty);

            decimal rate = 1;
            if (value.Contains('B'))
            {
                rate = 1000000000;
                value = value.Replace("B", String.Empty);
            }
            else if (value.Contains('M'))
            {
                rate = 1000000;
                value = value.Replace("M", String.Empty);
            }
            else if (value.Contains('K'))
            {
                rate = 1000;
                value = value.Replace("K", String.Empty);
            }

            decimal result;
            if (this._quoteManager.TryParseToDecimal(value, out result))
            {
                return result * rate;
            }

            return value;
        }

        /// <summary>
        /// Guarded by IsDisposed, so a second run does nothing. Errors from the client's Dispose
        /// are logged, and the status still ends at Disconnected.
        /// </summary>
        private void DisposeInternal()
        {
            if (IsDisposed)
                return;

            IsDisposed = true;

            try
            {
                if (_spClient != null)
                {
                    _spClient.Dispose();
                    _spClient = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }

            ConnectionStatus = SpcConnectionStatus.Disconnected;
        }

        #region Callback methods
        private void SpcCallback(ISimpleProtocolClient spCli, SPConnectionStatus connectionStatus, string message)
        {
            Log.Info("Connection status: {0} - {1}.", connectionStatus, message);

            // Only connected and disconnected reports change state; the other reports are just
            // logged.
            switch (connectionStatus)
            {
                case SPConnectionStatus.SPC_CONNECTED:
                    Log.Info("SPC is connected.");
                    SpcConnected();
                    break;
                case SPConnectionStatus.SPC_DISCONNECTED:
                    Log.Info("SPC is disconnected.");
                    SpcDisconnected();
                    break;
                case SPConnectionStatus.SPC_INVALID_INTERFACE:
                    Log.Info("Interface is invalid.");
                    break;
                case SPConnectionStatus.SPC_MAX_EXCEEDED:
                    Log.Info("Maximum number of requests exceeded.");
                    break;
                case SPConnectionStatus.SPC_SHUTTING_DOWN:
                    Log.Info("SPC is shutting down.");
                    break;
            }
        }
        #endregion

        #region Connection private's methods
        /// <summary>
        /// Ignores a connected report unless the status is still SpcCreated, so a repeated report
        /// cannot build a second PermissionManager. The sequence continues in
        /// PermissionManagerCallback.
        /// </summary>
        private void SpcConnected()
        {
            if (ConnectionStatus != SpcConnectionStatus.SpcCreated)
                return;

            ConnectionStatus = SpcConnectionStatus.SpcInitialized;

            _permissionManager = new PermissionManager(_spClient, PermissionManagerCallback);
        }

        private void SpcDisconnected()
        {
            // While the status is SpcDisconnecting, further disconnected reports are ignored, so
            // one disconnect starts exactly one teardown and one Service.Reconnect.
            if (ConnectionStatus != SpcConnectionStatus.SpcDisconnecting)
            {
                ConnectionStatus = SpcConnectionStatus.SpcDisconnecting;
                Task.Factory.StartNew(DisconnectInternal);

                Service.Reconnect();
            }
        }

        /// <summary>
        /// Runs on a background task. Subscribers are told to disconnect while the client still
        /// exists, because DisconnectAllAdvise returns early once the client is null. Then the
        /// managers and client are dropped, and the status returns to Disconnected even if
        /// something threw.
        /// </summary>
        private void DisconnectInternal()
        {
            try
            {
                DisconnectAllAdvise();

                _permissionManager = null;
                _quoteManager = null;

                if (_spClient != null)
                {
                    _spClient.Dispose();
                    _spClient = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }

            ConnectionStatus = SpcConnectionStatus.Disconnected;
        }

        /// <summary>
        /// Connects one subscriber and passes a callback that recurses into the same queue, so
        /// subscribers connect strictly one after another. The accepted flag is ignored. The chain
        /// ends when the queue is empty, when a subscriber never calls back, or when an exception
        /// is logged here.
        /// </summary>
        private void ReconnectSubscribers(Queue<ISubscriber> queue)
        {
            try
            {
                if (queue.Count > 0)
                {
                    var subscriber = queue.Dequeue();
                    subscriber.Connect(accepted => ReconnectSubscribers(queue));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
        }
        #endregion

        /// <summary>
        /// Filled once by the static constructor.
        /// </summary>
        private static readonly SpcConnectionStatus[] BusyConnectionStatus;

        public bool IsBusy
        {
            // Connected and Disconnected are not in the set, so IsBusy is false for both.
            get { return BusyConnectionStatus.Contains(ConnectionStatus); }
        }

        /// <summary>
        /// The field and format methods read _quoteManager only when this is false; Disconnected is
        /// not in the busy set, since the reconnect timer starts the client only when it isn't busy.
        /// </summary>
        private bool IsBusyOrDisconnected
        {
            get { return IsBusy || ConnectionStatus == SpcConnectionStatus.Disconnected; }
        }

        /// <summary>
        /// True only after ServerConfigurationLoaded; all the busy steps before it report false.
        /// </summary>
        public bool IsConnected
        {
            get { return ConnectionStatus == SpcConnectionStatus.Connected; }
        }

        /// <summary>
        /// Tells each registered subscriber to disconnect but keeps it in Subscribers, so
        /// ConnectAllAdvise can queue it again if its Initialized flag is false.
        /// </summary>
        private void DisconnectAllAdvise()
        {
            if (_spClient == null)
                return;

            if (Subscribers == null)
                return;

            foreach (var subscriber in Subscribers.Values)
                subscriber.Disconnect();
        }

        /// <summary>
        /// Used by Dispose. Unlike DisconnectInternal, this logs errors from the subscribers itself
        /// and continues.
        /// </summary>
        private void UnsubscribeAllItens()
        {
            if (_spClient == null)
                return;

            try
            {
                DisconnectAllAdvise();
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
        }

        /// <summary>
        /// On failure, the connection is torn down and restarted the same way as after a
        /// disconnected report. On success, the status becomes PermissionInitialized and a
        /// QuoteManager is built with the extra field "duration"; the sequence continues in
        /// QuoteManagerCallback.
        /// </summary>
        private void PermissionManagerCallback(PermissionManager permissionManager, bool permissionLoaded)
        {
            // Stored before the check, so the manager is kept even when loading failed, until
            // DisconnectInternal clears it.
            _permissionManager = permissionManager;

            if (!permissionLoaded)
            {
                Log.Warning("PermissionLoaded state is: '{0}'.", permissionLoaded);
                ConnectionStatus = SpcConnectionStatus.SpcDisconnecting;
                Task.Factory.StartNew(DisconnectInternal);

                Service.Reconnect();
                return;
            }

            ConnectionStatus = SpcConnectionStatus.PermissionInitialized;

            var options = new QuoteManager.Options()
                              {
                                  ExtraFields = new[] { "duration" }
                              };

            _quoteManager = new QuoteManager(_spClient, QuoteManagerCallback, options);
        }

        private void QuoteManagerCallback(QuoteManager quoteManager, bool quoteLoaded)
        {
            _quoteManager = quoteManager;

            // On failure only a warning is logged. The status stays PermissionInitialized, a busy
            // status, so the field methods keep returning defaults.
            if (!quoteLoaded)
            {
                Log.Warning("QuoteLoaded state is: '{0}'.", quoteLoaded);
                return;
            }

            ConnectionStatus = SpcConnectionStatus.QuoteInitialized;
            // Assignment replaces any previous handler, so only the latest connection sequence
            // receives the load notice.
            Service.ServerConfiguration.ConfigurationLoaded = ServerConfigurationLoaded;
            Service.ServerConfiguration.Load();
        }

        private void ServerConfigurationLoaded()
        {
            Log.Info("Server configuration was loaded.");

            if (PermissionManager == null)
            {
                Service.SetRequestLimit(0);
            }

            // Connected ends the busy sequence. The field and format methods start reading the
            // quote manager, and the queued subscribers are then reconnected.
            ConnectionStatus = SpcConnectionStatus.Connected;

            ConnectAllAdvise();
        }
        #endregion

        /// <summary>
        /// Fills the set of statuses that count as busy: every step between client creation and
        /// Connected, plus Disconnecting and Disposing. While IsBusy is true, or the status is
        /// Disconnected, the field and format methods return empty or raw values and never read
        /// _quoteManager, so a status added to the connection sequence belongs here if the quote
        /// manager may be null or partly loaded in it.
        /// </summary>
        static SimpleProtocolAsync()
        {
            BusyConnectionStatus = new[]
                                       {
                                           SpcConnectionStatus.SpcDisconnecting,
                                           SpcConnectionStatus.SpcCreated,
                                           SpcConnectionStatus.SpcInitialized,
                                           SpcConnectionStatus.PermissionInitialized,
                                           SpcConnectionStatus.QuoteInitialized,
                                           SpcConnectionStatus.RtdInitialized,
                                           SpcConnectionStatus.Disposing
                                       };
        }
    }
}
