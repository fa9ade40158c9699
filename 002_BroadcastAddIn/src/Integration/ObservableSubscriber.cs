/*
 * Abstract base for Excel observables that subscribe to a service. It holds the identifying
 * strings (key, service, topic, item) and an initialized flag, and it gives subclasses internal
 * state fields for an observer, a timer, cached arrays and a dataset entity. Subscribing,
 * connecting, disconnecting and disposing are left entirely to subclasses. SpCli gives every
 * subscriber the same asynchronous protocol client.
 */
using System;
using System.Threading;
using AESpcNET;
using Broadcast.AddIn.Business;
using Broadcast.AddIn.Controls.Function;
using Broadcast.AddIn.Entities;
using ExcelDna.Integration;

namespace Broadcast.AddIn.Integration
{
    public abstract class ObservableSubscriber : ISubscriber, IExcelObservable, IDisposable
    {
        private string _key;
        private string _service;
        private bool _isInitialized;
        private string _topic;
        private string _item;
        internal ContributorBusiness Business;
        internal string CacheKey;
        internal object[] CachedObjects;
        internal IExcelObserver _observer;
        internal Timer _timer;
        internal object[] _array;
        internal DataSetEntity dataSetVO;
        internal string LastText;
        internal string ValueType;

        /// <summary>
        /// The protected constructor sets nothing, so all strings start null and Initialized starts
        /// false until a subclass assigns them.
        /// </summary>
        protected ObservableSubscriber()
        {
        }

        /// <summary>
        /// Reads the static client on each access instead of caching it, so a client replaced on
        /// Service is picked up by every subscriber.
        /// </summary>
        protected SimpleProtocolAsync SpCli
        {
            get { return Broadcast.AddIn.Service.SpcAsync; }
        }

        /// <summary>
        /// Key is virtual so a subclass can compute it. Its setter, like the others here, is
        /// protected and can only be assigned from a subclass.
        /// </summary>
        public virtual string Key
        {
            get { return _key; }
            protected set { _key = value; }
        }

        public string Service
        {
            get { return _service; }
            protected set { _service = value; }
        }

        public string Topic
        {
            get { return _topic; }
            protected set { _topic = value; }
        }

        public virtual string Item
        {
            get { return _item; }
            protected set { _item = value; }
        }

        public bool Initialized
        {
            get { return _isInitialized; }
            protected set { _isInitialized = value; }
        }

        #region ISubscriber Members

        public abstract IDisposable Subscribe(IExcelObserver observer);

        /// <summary>
        /// The connection callback is optional and defaults to null, so a subclass must allow calls
        /// made without one.
        /// </summary>
        public abstract void Connect(BoolResponseCallback connectionCallback = null);

        public abstract void Disconnect();

        public abstract void Dispose();

        #endregion
    }
}
