namespace Broadcast.AddIn.Monitoring
{
    #region Using Directives

    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using Broadcast.AddIn.Properties;

    #endregion

    #region Used Codes

    #region Used Codes: Class: ProtocolProvider
    /// <summary>
    /// The class <c>Broadcast protocol provider</c>.
    /// </summary>
    /// <remarks>
    /// This class provides the protocol for subscription.
    /// </remarks>
    public class ProtocolProvider : ConcurrentDictionary<string, Protocol>, System.IDisposable
    {
        #region Used Codes: Members: Singleton instance
        /// <summary>
        /// Created lazily on first read of Instance; every caller shares this one registry of port
        /// to protocol.
        /// </summary>
        private static ProtocolProvider _instance;
        public static ProtocolProvider Instance
        {
            get
            {
                // Two threads reading Instance at once may each construct a provider, but only the
                // first one stored is kept and returned to both.
                if (_instance == null)
                    System.Threading.Interlocked.CompareExchange(ref _instance, new ProtocolProvider(), null);

                return _instance;
            }
        }
        #endregion

        #region Used Codes: Implementation: IDisposable
        private bool _isDisposed;
        /// <summary>
        /// The flag <c>is disposed</c>.
        /// </summary>
        /// <remarks>
        /// This flag specifies if the object was disposed.
        /// </remarks>
        public bool IsDisposed
        {
            get { return _isDisposed; }
            private set { _isDisposed = value; }
        }
        #endregion
        #endregion

        #region Unused Codes
        #region Unused Codes: Methods: IDynamicSubscription
        public void Subscribe(string port, ISubscriber subscriber)
        {
            if (IsDisposed) return;
            if (port == null) return;
            if (subscriber == null) return;

            bool isExist = false;
            Protocol protocol = null;

            // A port gets a protocol only on its first subscription; that protocol is started
            // before it is added to the registry.
            if (!TryGetValue(port, out protocol))
            {
                protocol = new Protocol(port);
                protocol.Start();

                // If another caller registered the same port first, TryAdd fails; this started
                // protocol is then released and the subscriber joins the registered one.
                isExist = TryAdd(port, protocol);

                if (!isExist)
                {
                    Log.Warning("Unable to register the protocol for {0}", subscriber.Key);
                    protocol.Dispose();
                    protocol = this[port];
                }
            }

            // Subscribers are keyed by Key, so a second subscriber with an existing Key is not
            // added, yet it is still connected below.
            if (!protocol.TryAdd(subscriber.Key, subscriber))
                Log.Warning("Unable to subscribe {0}", subscriber.Key);

            subscriber.Connect(null);
        }
        /// <summary>
        /// The method <c>Unsubscribe</c>.
        /// </summary>
        /// <param name="port">
        /// The port where the subscriber is connected.
        /// </param>
        /// <param name="subscriber">
        /// The subscriber to unsubscribe.
        /// </param>
        /// <remarks>
        /// This method unsubscribes the giving subscriber.
        /// </remarks>
        public void Unsubscribe(string port, ISubscriber subscriber)
        {
            if (IsDisposed) return;
            if (port == null) return;
            if (subscriber == null) return;

            // The subscriber is disconnected even when the port has no protocol registered.
            subscriber.Disconnect();

            Protocol protocol = null;
            if (!TryGetValue(port, out protocol))
                return;

            ISubscriber removed;
            // The protocol keeps running after its last subscriber is removed; protocols are
            // stopped only by Dispose.
            protocol.TryRemove(subscriber.Key, out removed);

            Log.Warning(Resources.ProtocolProvider.ItemRemoved, subscriber.Key);
        }
        #endregion
        #endregion

        #region Implementation: IDisposable
        public void Dispose()
        {
            try
            {
                if (IsDisposed) return;
                // Set before the protocols are disposed so Subscribe and Unsubscribe do nothing
                // from here on.
                IsDisposed = true;

                foreach (var item in Values)
                    item.Dispose();
            }
            catch (System.Exception ex)
            {
                // An exception from one protocol stops the loop, so the protocols after it are not
                // disposed.
                Log.Error(ex, false);
            }
        }
        #endregion
    }
    #endregion
}
