/*
 * Caches one Snapshot per symbol, fetching it from the client configuration on the first request.
 * A snapshot that is not empty is also subscribed to the schedule timer, and each timer callback
 * resends its values through the monitor. Application-type snapshots share one topic named after
 * GroupType.Application, and symbol-type snapshots use the symbol itself. Clear reverses those
 * subscriptions with the same topic rule before emptying the cache.
 */
using System.Collections.Concurrent;
using AESpcNET;

namespace Broadcast.AddIn.Configuration
{
    public static class SnapshotManager
    {
        #region Fields
        /// <summary>
        /// Keyed by symbol, or by the Application group name when the symbol is null or empty.
        /// Empty results are cached too, so the configuration is searched once per key.
        /// </summary>
        public static ConcurrentDictionary<string, Snapshot> Snapshots;
        #endregion
        #region Constructor
        static SnapshotManager()
        {
            SnapshotManager.Snapshots = new System.Collections.Concurrent.ConcurrentDictionary<string, Snapshot>();
        }
        #endregion
        #region Public Methods
        public static bool HasSnapshot(string symbol)
        {
            Snapshot snapshot = GetSnapshot(symbol);

            if (snapshot == null)
                return false;

            // GetSnapshot falls back to Snapshot.Empty, so this is true only for a configured
            // snapshot with positive Minutes.
            return snapshot.Minutes > 0;
        }

        public static int GetMinutes(string symbol)
        {
            Snapshot snapshot = GetSnapshot(symbol);
            int result = snapshot == null ? 0 : snapshot.Minutes;
            return result;
        }

        public static Snapshot GetSnapshot(string symbol)
        {
            Snapshot snapshot = Snapshot.Empty;

            try
            {
                if (string.IsNullOrEmpty(symbol))
                    symbol = GroupType.Application.ToString();

                // On a miss, TryGetValue sets snapshot to null, and the lines below replace it.
                if (Snapshots.TryGetValue(symbol, out snapshot))
                    return snapshot;
                else
                {
                    snapshot = Broadcast.AddIn.Contributor.BcLink.ClientConfiguration.FindSnapshot(symbol);
                    if (snapshot == null)
                    {
                        snapshot = Snapshot.Empty;
                    }
                    if (snapshot != null)
                    {
                        if (!snapshot.IsEmpty)
                        {
                            string str = string.Empty;
                            if (snapshot.Type == GroupType.Application)
                                str = GroupType.Application.ToString();
                            else if (snapshot.Type == GroupType.Symbol)
                                str = symbol;
                            // The subscription is made only while a new entry is being cached. The
                            // callback captures this snapshot so that UpdateSnapshot can pick the
                            // topic from its Type.
                            if (!string.IsNullOrEmpty(str))
                                Broadcast.AddIn.Contributor.BcLink.ScheduleTimer.Subscribe(str, snapshot.Minutes, new SnapshotCallback(info => UpdateSnapshot(info, snapshot)));
                        }
                    }
                    Snapshots.TryAdd(symbol, snapshot);
                }
            }
            catch (System.Exception exception)
            {
                // The failure is logged, and the method returns whatever snapshot value it had
                // reached, which is then not cached.
                Broadcast.AddIn.Log.Error(exception, false);
            }
            return snapshot;
        }

        public static void Clear()
        {
            foreach (string symbol in Snapshots.Keys)
            {
                Snapshot snapshot = Snapshots[symbol];
                if (snapshot == null || snapshot.IsEmpty)
                    continue;

                string topic = snapshot.Type == GroupType.Application ? GroupType.Application.ToString() : symbol;
                Broadcast.AddIn.Contributor.BcLink.ScheduleTimer.Unsubscribe(topic, snapshot.Minutes);
            }

            Snapshots.Clear();
        }

        public static void Update()
        {
            Broadcast.AddIn.Contributor.BcLinkFunctions.Monitor.SendAsync(true);
        }
        #endregion
        #region Private Methods
        private static void UpdateSnapshot(SnapshotInfo info, Snapshot snapshot)
        {
            // An empty topic is passed for application-wide snapshots. Otherwise the symbol
            // reported by the timer is used.
            string topic = snapshot.Type == GroupType.Application ? string.Empty : info.Symbol;
            Broadcast.AddIn.Contributor.BcLinkFunctions.Monitor.SendAsync(topic, info.Values, false);
        }
        #endregion
    }
}
