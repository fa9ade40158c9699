/*
 * Abstract base for an Excel-DNA RTD topic that is also a subscriber: it holds upper-cased
 * service, topic and item strings, a subscription key and an initialized flag, which start empty
 * or false. Derived classes supply Connect, Disconnect and GetKey, and reach the async client
 * through SpCli.
 */
using System;
using System.Collections.Generic;

namespace Broadcast.AddIn.Integration
{
    public abstract class TopicSubscriber : ExcelDna.Integration.Rtd.ExcelRtdServer.Topic, ISubscriber
    {
        protected SimpleProtocolAsync SpCli
        {
            // The fully qualified name is needed because this class's own Service property would
            // otherwise hide Broadcast.AddIn.Service.
            get { return Broadcast.AddIn.Service.SpcAsync; }
        }
                
        #region ctor
        public TopicSubscriber(ExcelDna.Integration.Rtd.ExcelRtdServer server, int topicId, IList<string> topicInfo)
            :base(server, topicId)
        {
            // topicInfo is not read here; the strings start empty rather than null.
            Service = String.Empty;
            Topic = String.Empty;
            Item = String.Empty;
            Key = String.Empty;
            Initialized = false;
        }  
        #endregion
        
        #region Methods                        
        public abstract void Connect(AESpcNET.BoolResponseCallback connectionCallback=null);
        public abstract void Disconnect();

        protected virtual string GetInfo(IList<string> topicInfo, int index)
        {
            // Gives an empty string for a negative or out-of-range index, a null or empty list, or
            // a null entry; for example ["svc","px"] gives "PX" at index 1 and "" at index 2.
            if (index > -1 && topicInfo != null && topicInfo.Count > 0 && topicInfo.Count > index)
            {
                var item = topicInfo[index] as string; //check existence
                if (item != null)
                {
                    return item.ToUpper(); //regular service/topic processing
                }
            }
            return String.Empty;
        }              

        /// <summary>
        /// gets a key of subscription
        /// </summary>
        protected abstract string GetKey();

        /// <summary>
        /// Hidden string: declared where the code names it; its text is not in the project.
        /// </summary>
        protected static string TopicSubscriber_0097_Connection_request_for { get { return null; } }
        #endregion

        #region Properties

        string service;
        public virtual string Service
        {
            get { return service; }
            protected set { service = value; }
        }

        string topic;
        public virtual string Topic
        {
            get { return topic; }
            protected set { topic = value; }
        }

        string item;
        public virtual string Item
        {
            get { return item; }
            protected set { item = value; }
        }

        /// <summary>
        /// Because this field is internal, code in the same assembly can set the key without the
        /// protected setter.
        /// </summary>
        internal string subscriptionKey;
        public string Key
        {
            get { return subscriptionKey; }
            protected set { subscriptionKey = value; }
        }

        bool initialized;
        public virtual bool Initialized
        {
            get { return initialized; }
            protected set { initialized = value; }
        }

        #endregion
    }
}
