/*
 * Exposes an Excel-DNA real-time data server under the COM ProgId AE.RTD. Each lifecycle override
 * forwards to the static BroadcastRtdManager, which owns the connection and the subscriptions.
 * This class creates one RtdTopic per Excel topic and keeps exceptions from reaching Excel.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ExcelDna.Integration.Rtd;

namespace Broadcast.AddIn.Rtd
{
    [ProgId("AE.RTD")]
    [ComVisible(true)]
    public partial class AERtdServer : ExcelDna.Integration.Rtd.ExcelRtdServer
    {
        public AERtdServer()
        {
        }

        protected override ExcelRtdServer.Topic CreateTopic(int topicId, IList<string> topicInfo)
        {
            // The topic receives this server, its id and the strings Excel passed, and ConnectData
            // later casts it back to RtdTopic.
            return new RtdTopic(this, topicId, topicInfo);
        }

        protected override bool ServerStart()
        {
            return BroadcastRtdManager.ServerStart();
        }
        protected override void ServerTerminate()
        {
            BroadcastRtdManager.ServerTerminate();
        }
        protected override int Heartbeat()
        {
            // The 60000 ms interval is set again on every heartbeat, so any other value set
            // elsewhere is overwritten at the next call.
            if (base.HeartbeatInterval != 60000)
            {
                base.HeartbeatInterval = 60000;
            }
            return base.HeartbeatInterval;
        }
        protected override object ConnectData(ExcelRtdServer.Topic topic, IList<string> topicInfo, ref bool newValues)
        {
            object oRet = null;
            try
            {
                // The base class handles the topic first, and only then does the manager subscribe
                // it.
                base.ConnectData(topic, topicInfo, ref newValues);
                oRet = BroadcastRtdManager.ConnectData(topic as RtdTopic, topicInfo, ref newValues);
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
                // A failure in either step is logged, and the cell gets BroadcastError.Error
                // instead of an exception.
                oRet = BroadcastError.Error;
            }
            return oRet;
        }
        protected override void DisconnectData(ExcelRtdServer.Topic topic)
        {
            BroadcastRtdManager.DisconnectData(topic as RtdTopic);
        }
    }
}
