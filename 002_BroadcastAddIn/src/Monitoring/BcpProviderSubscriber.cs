/*
 * Subscribes one Excel RTD topic to a connection found by port name and turns the data that
 * arrives into cell values. The constructor reads port, service, topic and item from positions 0
 * to 3 of the topic info and builds the key from them. Connect subscribes at most once until
 * Initialized is cleared again by a rejection or by Disconnect. Advise and request data both pass
 * through UpdateValue, which turns numeric strings into doubles before the base class publishes
 * them.
 */
using AESpcNET;
using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Integration;
using Broadcast.AddIn.Properties;
using ExcelDna.Integration.Rtd;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Broadcast.AddIn.Monitoring
{
    public class BcpProviderSubscriber : TopicSubscriber
    {
        #region Private Data Members

        /// <summary>
        /// Shared by every subscriber: the number format is chosen from the first value ever parsed
        /// and is then reused for all later values.
        /// </summary>
        private static NumberFormatInfo _numberFormatInfo;

        #endregion

        #region Properties

        public virtual string Port { get; protected set; }

        /// <summary>
        /// Identifies this instance, so equal topic texts still give distinct keys.
        /// </summary>
        public object RefHandle
        {
            get { return GetHashCode(); }
        }

        #endregion

        #region Constructors

        public BcpProviderSubscriber(
            ExcelRtdServer server,
            int topicId,
            IList<string> topicInfo)
            : base(server, topicId, topicInfo)
        {
            Port = GetInfo(topicInfo, 0);
            Service = GetInfo(topicInfo, 1);
            Topic = GetInfo(topicInfo, 2);
            Item = GetInfo(topicInfo, 3);
            // Must run after the four fields are set, since GetKey joins them.
            Key = GetKey();
            Initialized = false;
        }

        #endregion

        #region Public Methods

        public override void Connect(BoolResponseCallback connectionCallback = null)
        {
            BoolResponseCallback statusCallback = null;
            Log.Verbose("port.key = {0}".FormatString(Key));

            Protocol protocol;
            // An unknown port shows a general error, while a busy or disconnected port shows a
            // connection error; either way the caller hears that nothing was subscribed.
            if (!ProtocolProvider.Instance.TryGetValue(Port, out protocol))
            {
                // The base method is called directly so the error value reaches the cell without
                // passing through number parsing.
                base.UpdateValue(BroadcastError.Error);
                if (connectionCallback != null) connectionCallback(false);
                return;
            }

            if (protocol.IsBusy)
            {
                base.UpdateValue(BroadcastError.Connection);
                if (connectionCallback != null) connectionCallback(false);
                return;
            }

            if (protocol.ConnectionStatus == SpcConnectionStatus.Disconnected)
            {
                base.UpdateValue(BroadcastError.Connection);
                if (connectionCallback != null) connectionCallback(false);
                return;
            }

            // Repeated calls report success without subscribing again, so the protocol never gets
            // the same callbacks twice.
            if (Initialized)
            {
                if (connectionCallback != null)
                {
                    connectionCallback(true);
                }
                return;
            }

            // Set before the asynchronous connect so a second Connect made while the status is
            // still pending does not subscribe again.
            Initialized = true;

            // Runs this subscriber's own status handling first, then passes the same flag on to
            // the caller.
            statusCallback = new BoolResponseCallback(status =>
            {
                StatusCallback(status);
                if (connectionCallback != null) connectionCallback(status);
            });
            protocol.Connect(Service, Topic, Item, AdviseCallback, RequestCallback, statusCallback);
        }

        public void StatusCallback(bool accepted)
        {
            try
            {
                if (accepted)
                {
                    Log.Verbose("port.key = {0}, status = {1}", Key, accepted);
                    return;
                }

                Log.Warning("port.key = {0}, status = {1}", Key, accepted);
                // A rejected subscription is not live, so a later Connect subscribes again.
                Initialized = false;
                base.UpdateValue(BroadcastError.Connection);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public void RequestCallback(string data)
        {
            try
            {
                // This calls the parsing UpdateValue below, not the base one.
                UpdateValue(data);
                Log.Verbose("port.request.key = {0}, value = {1}", Key, data);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public void AdviseCallback(string service, string topic, string item, string data)
        {
            try
            {
                UpdateValue(data);
                Log.Verbose("port.advise.key = {0}, value = {1}", Key, data);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Exceptions are logged rather than rethrown because this runs inside protocol callbacks.
        /// </summary>
        public void UpdateValue(object value)
        {
            try
            {
                base.UpdateValue(ParseToExcelDouble(value));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public override void Disconnect()
        {
            try
            {
                // Cleared first so that a later Connect subscribes again even when the port is no
                // longer known.
                Initialized = false;

                Protocol protocol;
                if (ProtocolProvider.Instance.TryGetValue(Port, out protocol))
                {
                    protocol.Disconnect(Service, Topic, Item, AdviseCallback);

                    Log.Verbose("port.key = {0}".FormatString(Key));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        #endregion

        #region Protected and Private Methods

        /// <summary>
        /// Lazily fills the shared format, so the value passed matters only on the first call.
        /// </summary>
        protected static NumberFormatInfo GetNumberFormatInfo(string value)
        {
            if (_numberFormatInfo == null)
            {
                _numberFormatInfo = DataParser.GetNumberFormatInfoByValue(value);
            }

            return _numberFormatInfo;
        }

        protected override string GetKey()
        {
            var key = string.Join(Resources.TERM_KEY_SEPARATOR, Port, Service, Topic, Item, RefHandle);
            return key;
        }

        /// <summary>
        /// Null becomes an empty string. A string that is not a company code and that the parser
        /// accepts as a number comes back as a double. Anything else, including a company code or
        /// an unparseable string, is returned unchanged.
        /// </summary>
        private object ParseToExcelDouble(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var originalValue = value as string;
            if (!originalValue.IsCompanyCode())
            {
                double doubleValue;
                // Non-string values are parsed as an empty string, so the parse fails and they
                // fall through unchanged.
                var valueToParse = value as string ?? string.Empty;
                if (DataParser.TryParseToDouble(valueToParse, GetNumberFormatInfo(valueToParse), out doubleValue))
                {
                    return doubleValue;
                }
            }

            return value;
        }

        #endregion
    }
}
