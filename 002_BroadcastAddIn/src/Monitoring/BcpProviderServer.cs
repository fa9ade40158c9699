namespace Broadcast.AddIn.Monitoring
{
    using System;
    using System.Runtime.InteropServices;
    using ExcelDna.Integration;
    using ExcelDna.Integration.Rtd;
    using global::Broadcast.AddIn.Integration;
    using global::Broadcast.AddIn.Properties;
    using System.Collections.Generic;

    /// <summary>
    /// The RTD Server.
    /// </summary>
    [ComVisible(true)]
    [ProgId(ProgId)]
    public class BcpProviderServer : ExcelRtdServer
    {
        /// <summary>
        /// The name of this server.
        /// </summary>
        public const string ProgId = "BcpProviderServer";

        private bool executeInitialUpdate;

        /// <summary>
        /// #N/A, the value a topic of another kind gets.
        /// </summary>
        private static object NotApplicableComError
        {
            get { return ExcelError.ExcelErrorNA.ToComError(); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BcpProviderServer"/> class.
        /// </summary>
        public BcpProviderServer()
        {
        }

        /// <summary>
        /// Creates the topic.
        /// </summary>
        /// <param name="topicId">The topic id.</param>
        /// <param name="topicInfo">The topic info.</param>
        /// <returns>The topic.</returns>
        protected override Topic CreateTopic(int topicId, IList<string> topicInfo)
        {
            return new BcpProviderSubscriber(this, topicId, topicInfo);
        }

        /// <summary>
        /// Servers the start.
        /// </summary>
        /// <returns>If true continue.</returns>
        protected override bool ServerStart()
        {
            // A repeated start while already started returns true without logging again or calling
            // the base start; the flag is cleared only in ServerTerminate.
            if (this.executeInitialUpdate)
            {
                return true;
            }

            this.executeInitialUpdate = true;
            Log.Info(Resources.RTDServerStarted, this.ToInvariantString());

            return base.ServerStart();
        }

        /// <summary>
        /// Server the terminate.
        /// </summary>
        protected override void ServerTerminate()
        {
            this.executeInitialUpdate = false;
            base.ServerTerminate();
            Log.Info(Resources.RTDServerStopped, this.ToInvariantString());
        }

        /// <summary>
        /// Heartbeats this instance.
        /// </summary>
        /// <returns>The heartbeat interval in milliseconds.</returns>
        protected override int Heartbeat()
        {
            // The interval is forced back to 60000 ms on every heartbeat, so any other value set
            // elsewhere lasts only until the next call.
            if (this.HeartbeatInterval != 60000)
            {
                this.HeartbeatInterval = 60000;
            }

            return this.HeartbeatInterval;
        }

        /// <summary>
        /// The server's text for the log, independent of the current culture.
        /// </summary>
        private string ToInvariantString()
        {
            return Convert.ToString(this, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Connects the  topic data.
        /// </summary>
        /// <param name="topic">The topic.</param>
        /// <param name="topicInfo">The topic info.</param>
        /// <param name="newValues">if set to <c>true</c> new values available.</param>
        /// <returns>Any data known, or <c>null</c>.</returns>
        protected override object ConnectData(Topic topic, IList<string> topicInfo, ref bool newValues)
        {
            // Stays an empty string when the topic is connected but the base returns nothing more
            // specific.
            var result = (object)string.Empty;

            try
            {
                var t = topic as BcpProviderSubscriber;
                // Only BcpProviderSubscriber topics are registered with the provider; any other
                // topic type gets an error value and is never subscribed.
                if (t == null)
                {
                    Log.Warning(Resources.BcpProviderServer_UnsupportedTopic);
                    result = NotApplicableComError;
                    return result;
                }

                result = base.ConnectData(topic, topicInfo, ref newValues);
                Log.Info(Resources.BcpProviderServer_ConnectDataExecuting, t.Port, t.Service, t.Topic, t.Item, t.TopicId, newValues);

                // Subscription happens after the base connect, so an exception here logs and
                // returns #N/A even though the base connect already ran.
                ProtocolProvider.Instance.Subscribe(t.Port, t);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // Any failure shows as #N/A in the cell instead of propagating into Excel.
                result = ExcelError.ExcelErrorNA;
            }

            return result;
        }

        /// <summary>
        /// Disconnects the data.
        /// </summary>
        /// <param name="topic">The topic.</param>
        protected override void DisconnectData(Topic topic)
        {
            try
            {
                var t = topic as BcpProviderSubscriber;
                if (t != null)
                {
                    // Unsubscribing comes before the base disconnect so the provider stops feeding
                    // the topic before it is released.
                    ProtocolProvider.Instance.Unsubscribe(t.Port, t);
                    base.DisconnectData(topic);
                    Log.Info(Resources.BcpProviderServer_DisconnectDataExecuting, t.Key);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed so one failing disconnect cannot break
                // Excel's disconnect call.
                Log.Error(ex);
            }
        }
    }
}
