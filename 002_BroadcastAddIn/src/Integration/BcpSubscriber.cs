using System;
using System.Collections.Generic;
using AESpcNET;
using Broadcast.AddIn.Various;

namespace Broadcast.AddIn.Integration {
    /// <summary>
    /// Provides Bcp API (AES bridge API) data subscriptions.
    /// </summary>
    public class BcpSubscriber : TopicSubscriber {

        /// <summary>
        /// Gets the symbol.
        /// </summary>
        /// <value>The symbol.</value>
        public string Symbol { get; protected set; }

        /// <summary>
        /// Gets the field name.
        /// </summary>
        /// <value>The field name.</value>
        public string Field { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BcpSubscriber"/> class.
        /// </summary>
        /// <param name="server">Address of <see cref="ExcelDna.Integration.Rtd.ExcelRtdServer"/> to be used.</param>
        /// <param name="topicId">Topic Id of the subscription.</param>
        /// <param name="topicInfo">Information pertinent to the subscription.</param>
        public BcpSubscriber(ExcelDna.Integration.Rtd.ExcelRtdServer server, int topicId, IList<string> topicInfo)
            : base(server, topicId, topicInfo) {
            Service = GetInfo(topicInfo, 0);
            Topic = GetInfo(topicInfo, 1);
            Symbol = GetInfo(topicInfo, 2);
            Field = GetInfo(topicInfo, 3);
            // Item is built from the grid template with the symbol and field merged in; Service
            // and Topic are taken from the first two topic entries.
            Item = Configuration.Intraday.Default.merge(Configuration.Intraday.Default.bcplkgrid_smry_grid_template, new string[] { Symbol, Field });
            Key = GetKey();
            Initialized = false;
        }

        /// <summary>
        /// Connects this BCP subscription.
        /// </summary>
        /// <param name="connectionCallback">SpiderCore notification callback.</param>
        public override void Connect(BoolResponseCallback connectionCallback = null) {
            QuoteServiceLevel quote_svc_lvl;

            // A missing, busy or disconnected client shows the connection error in the cell; the
            // callback is not invoked in this case.
            if (SpCli == null || SpCli.IsBusy || SpCli.ConnectionStatus == SpcConnectionStatus.Disconnected) {
                Log.Info(Strings.Subscription_conn_callback_connec, Key, BroadcastError.Connection);
                base.UpdateValue(BroadcastError.Connection);
                return;
            }

            // Initialized is set only by an accepted status, so a repeated connect after
            // acceptance is ignored; a connect issued while a request is still pending is not
            // blocked by this check.
            if (Initialized) {
                Log.Info(TopicSubscriber_0097_Connection_request_for, Key);
                return;
            }

            // A symbol whose permission reads RTQR is never subscribed: the cell gets a fixed
            // value, the callback reports true, and the subscriber is removed from the client. If
            // the permission lookup fails, the code falls through and subscribes anyway.
            if (SpCli.TryGetPermission(Symbol, out quote_svc_lvl) && quote_svc_lvl == QuoteServiceLevel.RTQR) {
                Log.Info(Business.ContentHelper._0__0_quote_is_free_RTQR__BCP_will_not_subscribe, Key);
                base.UpdateValue(Business.ContributorBaseBusiness.Contribution_object_value_cannot_be_null);
                if (connectionCallback != null) {
                    connectionCallback(true);
                }
                SpCli.Unsubscribe(this);
                return;
            }

            Log.Info(Business.ContentHelper._0__0_status_or_merit_cannot_be_verified__initiating_subscription_on_best_effort_basis_, Key);
            // The status callback runs before the caller's callback, so Initialized is already set
            // when the caller learns of an accepted connection.
            SpCli.Connect(Service, Topic, Item, AdviseCallback, RequestCallback, (status) => {
                StatusCallback(status);
                if (connectionCallback != null) {
                    connectionCallback(status);
                }
            });
        }

        /// <summary>
        /// Diconnects this BCP subscription.
        /// </summary>
        public override void Disconnect() {
            if (SpCli == null) {
                return;
            }
            try {
                // Initialized is cleared before the client call, so a failed disconnect still lets
                // a later Connect subscribe again.
                Initialized = false;
                SpCli.Disconnect(Service,Topic,Item,AdviseCallback);
                Log.Verbose(Plugin_0076__BcpSubscriber__0__0_unsubscribed_using_SPC_API, Key);
            } catch (Exception e) {
                Log.Error(e, false);
            }
        }

        /// <summary>
        /// A callback being hit upon a connection or rejection of an internal subscription to SpiderCore.
        /// </summary>
        /// <param name="accepted">if set to <c>true</c> connection was successfull.</param>
        public void StatusCallback(bool accepted) {
            try {
                if (accepted) {
                    Initialized = true;
                    Log.Verbose(Plugin_0094__BcpSubscriber__0__1__connected, Key, accepted);
                } else {
                    Log.Warning(Plugin_0094__BcpSubscriber__0__1__connected, Key, accepted);
                    base.UpdateValue(BroadcastError.Connection);
                    return;
                }
                UpdateNotify();
            } catch (Exception e) {
                Log.Error(e, false);
            }
        }

        /// <summary>
        /// A callback being hit upon a response from the BCP protocol.
        /// </summary>
        /// <param name="data">A protocol data record.</param>
        public void RequestCallback(string data) {
            try {
                // Responses and updates go through the same filtering and formatting path.
                UpdateValue(data);
                Log.Verbose(Plugin_0069__BcpSubscriber__0__1__received_RequestCallback, Key, data);
            } catch (Exception e) {
                Log.Error(e, false);
            }
        }

        /// <summary>
        /// A callback being hit upon an update from the BCP protocol.
        /// </summary>
        /// <param name="data">A protocol data record.</param>
        public void AdviseCallback(string service, string topic, string item, string data) {
            try {
                UpdateValue(data);
                Log.Verbose(Plugin_0067__BcpSubscriber__0__1__received_AdviseCallback, Key, data);
            } catch (Exception e) {
                Log.Error(e, false);
            }
        }

        /// <summary>
        /// Updates the value of the subscription.
        /// </summary>
        /// <param name="value">The value.</param>
        public void UpdateValue(object value) {
            try {
                if (SpCli == null) {
                    return;
                }
                // A null value, or any value whose text contains "-9999", blanks the cell instead
                // of being formatted; the check is a substring match, so "-99990" is blanked too.
                if (value == null || value.ToString().Contains("-9999")) {
                    base.UpdateValue(string.Empty);
                    return;
                }
                // The field name selects how the client formats the raw value.
                base.UpdateValue(SpCli.FormatRealTimeData(Field, value));
            } catch (Exception e) {
                Log.Error(e, false);
            }
        }

        #region private
        // Hidden strings: declared where the code names them; their text is not in the project.
        private static string Plugin_0067__BcpSubscriber__0__1__received_AdviseCallback { get { return null; } }
        private static string Plugin_0069__BcpSubscriber__0__1__received_RequestCallback { get { return null; } }
        private static string Plugin_0076__BcpSubscriber__0__0_unsubscribed_using_SPC_API { get { return null; } }
        private static string Plugin_0094__BcpSubscriber__0__1__connected { get { return null; } }

        protected override string GetKey() {
            // The hash code is appended so that two cells with the same service, topic and item
            // still get distinct keys.
            return String.Join(Business.ContributorBaseBusiness.Comma_separator, Service, Topic, Item, GetHashCode());
        }
        #endregion

    }
}
