/*
 * An Excel real-time-data server, exposed to COM under its ProgId, that lets the ExcelDna base
 * class run the RTD protocol and hands startup, shutdown, and per-topic connect and disconnect to
 * the static BroadcastRtdManager. Each topic it creates is an RtdTopic, which is the type the
 * manager's casts expect.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ExcelDna.Integration.Rtd;
using System.Windows.Forms;

namespace Broadcast.AddIn.Rtd
{
    [ComVisible(true)]
    [ProgId("BCPRTDSERVER")]
    public class BroadcastRtdServer : ExcelRtdServer
    {
        #region fields
        private bool _serverStarted;
        #endregion //fields


        #region constructors
        public BroadcastRtdServer() { }
        #endregion //constructors


        #region overrides
        protected override Topic CreateTopic(int topicId, IList<string> topicInfo)
        {
            return new RtdTopic(this, topicId, topicInfo);
        }

        protected override bool ServerStart()
        {
            // The flag is set before starting, so any later call returns true even if the first
            // start failed.
            if (!_serverStarted)
            {
                _serverStarted = true;
                if (base.ServerStart())
                    return BroadcastRtdManager.ServerStart();
                return false;
            }
            return true;
        }

        protected override void ServerTerminate()
        {
            base.ServerTerminate();

            BroadcastRtdManager.ServerTerminate();
        }

        protected override int Heartbeat()
        {
            // Pins the heartbeat to 60000 ms, one minute, on every poll.
            if (base.HeartbeatInterval != 60000)
                base.HeartbeatInterval = 60000;
            return base.HeartbeatInterval;
        }

        protected override object ConnectData(Topic topic, IList<string> topicInfo, ref bool newValues)
        {
            object returnValue = null;

            try
            {
                returnValue = base.ConnectData(topic, topicInfo, ref newValues);

                // The manager's value replaces whatever the base call returned.
                returnValue = BroadcastRtdManager.ConnectData(topic as RtdTopic, topicInfo, ref newValues);
            }
            catch (Exception ex)
            {
                // A failure is logged and the cell gets BroadcastError.Error instead of the
                // exception.
                Log.Error(ex, false);

                returnValue = BroadcastError.Error;
            }

            return returnValue;
        }

        protected override void DisconnectData(Topic topic)
        {
            BroadcastRtdManager.DisconnectData(topic as RtdTopic);
        }

        #endregion //overrides
    }
}
