// Stand-in for Excel-DNA's ExcelRtdServer and its Topic: the server side of Excel's RTD function. The host
// (ExcelDna.Host.AddInHost) starts a server once, connects a topic per distinct topic list, pulls updated values
// and disconnects topics that no cell uses any more.
using System;
using System.Collections.Generic;
using ExcelDna.Host;

namespace ExcelDna.Integration.Rtd
{
    public abstract class ExcelRtdServer
    {
        private int _heartbeatInterval = 15000;

        /// <summary>Milliseconds between the host's Heartbeat calls.</summary>
        protected int HeartbeatInterval
        {
            get { return _heartbeatInterval; }
            set { _heartbeatInterval = value; }
        }

        internal DateTime LastHeartbeat = DateTime.UtcNow;

        protected virtual bool ServerStart() { return true; }
        protected virtual void ServerTerminate() { }
        protected virtual Topic CreateTopic(int topicId, IList<string> topicInfo) { return new Topic(this, topicId); }
        /// <summary>The returned value is the cell's first value.</summary>
        protected virtual object ConnectData(Topic topic, IList<string> topicInfo, ref bool newValues) { return topic.Value; }
        protected virtual void DisconnectData(Topic topic) { }
        protected virtual int Heartbeat() { return 1; }

        internal bool HostStart() { return ServerStart(); }
        internal void HostTerminate() { ServerTerminate(); }
        internal void HostDisconnect(Topic topic) { DisconnectData(topic); }

        internal void HostHeartbeat()
        {
            if ((DateTime.UtcNow - LastHeartbeat).TotalMilliseconds < _heartbeatInterval) return;
            LastHeartbeat = DateTime.UtcNow;
            Heartbeat();
        }

        /// <summary>Creates and connects a topic; value is what the cell shows first.</summary>
        internal Topic HostConnect(int topicId, IList<string> topicInfo, Action notify, out object value)
        {
            Topic topic = CreateTopic(topicId, topicInfo);
            topic.Notify = notify;
            bool newValues = true;
            value = ConnectData(topic, topicInfo, ref newValues);
            return topic;
        }

        public class Topic
        {
            internal object Value;
            internal Action Notify;

            protected internal Topic(ExcelRtdServer server, int topicId)
            {
                TopicId = topicId;
            }

            public int TopicId { get; private set; }

            /// <summary>Stores a new value and tells the host; a value equal to the current one is ignored.</summary>
            public void UpdateValue(object value)
            {
                lock (this)
                {
                    if (Equals(Value, value)) return;
                    Value = value;
                }
                UpdateNotify();
            }

            /// <summary>Tells the host the topic has a value to pull, even when it did not change.</summary>
            public void UpdateNotify()
            {
                Action notify = Notify;
                if (notify != null) notify();
            }
        }
    }
}
