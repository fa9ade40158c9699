/*
 * Excel real-time data server, registered for COM, that turns each RTD formula topic into a
 * BcpSubscriber and passes subscribe and unsubscribe requests to the async protocol client held by
 * Service.SpcAsync. Excel drives the order of calls: ServerStart first, then ConnectData for each
 * new topic, DisconnectData when a topic is dropped, and ServerTerminate at shutdown. Connect and
 * disconnect errors are logged and caught, so they never reach Excel.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ExcelDna.Integration;
using ExcelDna.Integration.Rtd;

using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Properties;


namespace Broadcast.AddIn.Integration
{
    [ComVisible(true)]
    [ProgId("BcpServer")]
    public class BcpServer : ExcelRtdServer
    {

        #region Private Field

        private bool _serverStarted;
        /// <summary>
        /// Read again from Service on every access, so each call uses whichever client Service
        /// holds at that moment.
        /// </summary>
        protected SimpleProtocolAsync SpCli
        {
            get
            {
                SimpleProtocolAsync s = Service.SpcAsync;

                return s;
            }
        }

        #endregion


        #region Constructor

        public BcpServer()
            : base()
        {

        }

        #endregion


        #region Overrides

        protected override Topic CreateTopic(int topicId, IList<string> topicInfo)
        {
            return new BcpSubscriber(this, topicId, topicInfo);
        }

        protected override bool ServerStart()
        {
            // Repeated starts return true without logging again or calling the base a second time.
            // ServerTerminate clears the flag so a later start runs in full.
            if (!_serverStarted)
            {
                _serverStarted = true;
                Log.Info(Resources.ServerStarted, this);
                return base.ServerStart();
            }
            else
            {
                return true;
            }
        }

        protected override void ServerTerminate()
        {
            _serverStarted = false;
            base.ServerTerminate();
            Log.Info(Resources.ServerStopped, this);
        }

        protected override int Heartbeat()
        {
            // Each time Excel polls, the heartbeat is set back to 60000 ms (one minute), replacing
            // any other interval.
            if (60000 != base.HeartbeatInterval)
            {
                base.HeartbeatInterval = 60000;
            }

            return (base.HeartbeatInterval);
        }

        protected override object ConnectData(Topic topic, IList<string> topicInfo, ref bool newValues)
        {
            // #N/A stays in the cell when the topic subscribes but the client is neither Connected
            // nor SpcCreated.
            object returnValue = ExcelError.ExcelErrorNA;

            try
            {
                BcpSubscriber ssTopic = topic as BcpSubscriber;

                if (ssTopic != null)
                {

                    returnValue = base.ConnectData(topic, topicInfo, ref newValues);

                    Log.Info("RTD connect: {0}->{1}->{2}, Topic: {3}, new: {4}", ssTopic.Service, ssTopic.Topic, ssTopic.Item, ssTopic.TopicId, newValues);

                    SpCli.Subscribe(ssTopic);

                    // On a connected or newly created client, the cell shows an empty string, and
                    // newValues makes Excel read it at once.
                    if(SpCli.ConnectionStatus == SpcConnectionStatus.Connected ||
                        SpCli.ConnectionStatus == SpcConnectionStatus.SpcCreated)
                    { 
                        returnValue = string.Empty;
                        newValues = true;
                    }
                }
                else
                {
                    Log.Warning("RtdServer supports BcpSubscribers only", this);
                    // Topics that are not BcpSubscriber instances get #REF!.
                    returnValue = ExcelError.ExcelErrorRef;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
                // Any exception thrown while connecting shows #NAME? in the cell.
                returnValue = ExcelError.ExcelErrorName.ToComError();
            }

            return returnValue;
        }

        protected override void DisconnectData(Topic topic)
        {
            try
            {
                BcpSubscriber ssTopic = topic as BcpSubscriber;

                if (ssTopic != null)
                {
                    // If Unsubscribe throws, base.DisconnectData is skipped and only the error is
                    // logged.
                    SpCli.Unsubscribe(ssTopic);
                    base.DisconnectData(topic);

                    Log.Info("RTD disconnect: {0}", ssTopic.Key);
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
            }
        }

        #endregion
    }
}
