using System;

using Broadcast.AddIn.Business;
using Broadcast.AddIn.Configuration;

namespace Broadcast.AddIn.Caching
{
    /// <summary>
    /// CacheFactory All caching needs should use CacheFactory to create the caching provider.
    /// </summary>
    public class CacheFactory
    {

        #region Public Static Methods
        /// <summary>
        /// Creates a new CacheProvider based on appsettings key value
        /// </summary>
        /// <param name="session">The session for cache naming purposes.  Defaults to: 'Default'</param>
        public static CacheProvider Create(string session = null)
        {

            var persist = false;

            // A null, empty or whitespace session falls back to the default session name, so a
            // factory-built provider always has a session.
            if (string.IsNullOrWhiteSpace(session))
                session = CacheProvider.DefaultSession;

            persist = GetCacheSessionPersistent(session);

            return new CacheProvider(session: session, persist: persist);

        }
        #endregion

        #region Private Static Methods
        /// <summary>
        /// Returns whether the cache session should be persisted
        /// </summary>
        private static bool GetCacheSessionPersistent(string sessionName)
        {

            var persist = false;

            // Sessions not listed in the client configuration are never persisted.
            if (!Service.ClientConfiguration.CacheSessions.Contains(sessionName))
                return persist;

            var item = Service.ClientConfiguration.CacheSessions[sessionName];

            // Persistence is read only from a CacheSession entry; any other entry type leaves it
            // false.
            if (item is CacheSession)
                persist = (item as CacheSession).Persist;

            return persist;

        }
        #endregion

    }
}
