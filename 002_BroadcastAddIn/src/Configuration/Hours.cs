/*
 * Defines Hour, a named time window of a group type whose start and end are serialized as
 * formatted XML attributes, and HourManager, a process-wide cache of windows per symbol. GetHour
 * fills the cache on first request from BcLink.ClientConfiguration and registers ScheduleTimer
 * callbacks at the window's start and one minute after its end; those callbacks trigger a monitor
 * send. Clear removes the same registrations before emptying the cache. TryGetHour and
 * IsOutScheduleTime turn a cached window into time-of-day spans and test BcLink.ServerTime against
 * them.
 */
using System;
using System.Collections.Concurrent;

using AESpcNET;
using AESpcNET.Utility;

using Broadcast.AddIn.Business;
using Broadcast.AddIn.Contributor;

namespace Broadcast.AddIn.Configuration
{
    [Serializable]
    public class Hour : BcLinkGroupBase, ICloneable<Hour>
    {
        #region Field Members...
        private static Hour _empty;
        private DateTime st; private DateTime et;
        public static string TimeFormat;
        #endregion

        #region Static Constructs...
        static Hour()
        {
            // The format string is read once when the type is first used, so a later reassignment
            // of ContributorBaseBusiness.FormatTimeString does not change serialization.
            TimeFormat = ContributorBaseBusiness.FormatTimeString;
        }
        #endregion

        #region Public Properties...
        public static Hour Empty
        {
            get
            {
                // Empty is created on first access and then reused as one shared instance, and
                // GetHour caches it for symbols that have no configured window.
                if (_empty == null)
                {
                    _empty = new Hour();
                    _empty.Type = GroupType.None;
                    _empty.StartTime = DateTime.MinValue;
                    _empty.EndTime = DateTime.MinValue;
                }
                return _empty;
            }
        }

        public bool IsEmpty
        {
            get
            {
                // Any one missing part counts as empty. A default-constructed Hour is therefore
                // empty, because its StartTime is MinValue even though its EndTime is today.
                return (this.Type == GroupType.None ||
                        StartTime == DateTime.MinValue || 
                        EndTime == DateTime.MinValue);
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public DateTime StartTime { get { return st; } set { st = value; } }

        [System.Xml.Serialization.XmlAttribute("StartTime")]
        public string StartTimeFormatted
        {
            get
            {
                DateTime startTime = this.StartTime;
                // A local copy is made because GetString takes the value by ref, and the text uses
                // the shared TimeFormat.
                return DateTimeHelper.GetString(ref startTime, TimeFormat);
            }
            set
            {
            }
        }

        [System.Xml.Serialization.XmlIgnore()]
        public DateTime EndTime { get { return et; } set { et = value; } }

        [System.Xml.Serialization.XmlAttribute("EndTime")]
        public string EndTimeFormatted
        {
            get
            {
                DateTime endTime = this.EndTime;
                return DateTimeHelper.GetString(ref endTime, TimeFormat);
            }
            set
            {
            }
        }
        #endregion

        #region Public Methods...
        public Hour()
        {
            this.StartTime = DateTime.MinValue;
            this.EndTime = DateTime.Today;
        }

        public Hour(GroupType type, string name, DateTime startTime, DateTime endTime)
            : base(type, name)
        {
            this.StartTime = startTime;
            this.EndTime = endTime;
        }

        public Hour Clone()
        {
            return new Hour(this.Type, this.Name, this.StartTime, this.EndTime);
        }
        #endregion
    }

    public static class HourManager
    {
        #region Field Members...
        private static ConcurrentDictionary<string, Hour> Hours;
        #endregion

        #region Static Constructs...
        static HourManager()
        {
            Hours = new ConcurrentDictionary<string, Hour>();
        }
        #endregion

        #region Public Methods...
        public static Hour GetHour(string symbol)
        {
            object key = null;
            Hour hour = Hour.Empty;

            if (StringHelper.IsNotNull(symbol))
            {
                // Any cached entry ends the lookup here without consulting configuration again,
                // including Hour.Empty stored for unconfigured symbols.
                if (Hours.TryGetValue(symbol, out hour))
                    return hour;

                hour = BcLink.ClientConfiguration.FindHour(symbol);

                if (hour == null)
                    hour = Hour.Empty;

                if (hour != null && hour.IsEmpty == false)
                {
                    // Application-typed windows share one schedule key named after the enum value,
                    // symbol-typed windows are keyed by the symbol, and other types get
                    // string.Empty.
                    switch (hour.Type)
                    {
                        case GroupType.Application: key = GroupType.Application.ToString(); break;
                        case GroupType.Symbol: key = symbol; break;
                        default: key = string.Empty; break;
                    }

                    if (StringHelper.IsNotNull(key as string))
                    {
                        BcLink.ScheduleTimer.AddSchedule(key as string, hour.StartTime.Parse(), UpdateTime);
                        // The second callback fires one minute after the end time, which is past
                        // the inclusive end bound checked by IsOutScheduleTime. Clear removes it
                        // using the same offset.
                        BcLink.ScheduleTimer.AddSchedule(key as string, hour.EndTime.Parse().Add(TimeSpan.FromMinutes(1)), UpdateTime);
                    }
                }

                // TryAdd keeps the first value if another thread cached the same symbol in the
                // meantime.
                Hours.TryAdd(symbol, hour);
            }
            return hour;
        }

        public static bool TryGetHour(string symbol, out TimeSpan startTime, out TimeSpan endTime)
        {
            bool success = false;

            object hour = GetHour(symbol);

            // Parse on each DateTime yields the time-of-day spans that IsOutScheduleTime compares.
            // An empty window reports MinValue for both spans and returns false.
            if (hour is Hour && (hour as Hour).IsEmpty == false)
            {
                startTime = (hour as Hour).StartTime.Parse();
                endTime = (hour as Hour).EndTime.Parse();
                success = true;
            }
            else
            {
                startTime = TimeSpan.MinValue;
                endTime = TimeSpan.MinValue;
                success = false;
            }

            return success;
        }

        public static bool IsOutScheduleTime(TimeSpan startTime, TimeSpan endTime)
        {
            bool applyScheduleTime = false;
            bool isInRange = false;
            TimeSpan serverTime;

            // Checking applies only when both bounds are set, so the MinValue outputs of
            // TryGetHour make the method return false.
            if (startTime != TimeSpan.MinValue)
                applyScheduleTime = endTime != TimeSpan.MinValue;
            else
                applyScheduleTime = false;

            // Equal bounds match neither branch, so isInRange stays false and a set window whose
            // start equals its end always reports out of schedule.
            if (startTime < endTime)
            {
                if (BcLink.ServerTime >= startTime && BcLink.ServerTime <= endTime)
                    isInRange = true;
            }
            else if (startTime > endTime)
            {
                // Overnight example with start 22:00 and end 06:00. A server time of 02:00 is
                // below both bounds, so it becomes 26:00, which lies within 22:00..30:00 and is in
                // range. A server time of 23:00 is not shifted and is also in range. A server time
                // of 12:00 is not shifted and fails 12:00 >= 22:00, so it is out.
                serverTime = BcLink.ServerTime;
                if (serverTime < startTime && serverTime <= endTime)
                    serverTime = serverTime.Add(TimeSpan.FromDays(1));

                if (serverTime >= startTime && serverTime <= endTime.Add(TimeSpan.FromDays(1)))
                    isInRange = true;
            }

            if (applyScheduleTime)
                return !isInRange;

            return false;
        }

        public static void Clear()
        {
            foreach (var item in Hours.Keys)
            {
                string key = item.ToString();
                
                Hour hour = Hours[key];

                if (hour != null && hour.IsEmpty == false)
                {
                    // Keys are rebuilt the way GetHour built them, with Application windows under
                    // the shared name and the others under the cached symbol, so the matching
                    // schedule entries are the ones removed.
                    if (hour.Type == GroupType.Application)
                        key = GroupType.Application.ToString();

                    BcLink.ScheduleTimer.Remove(key, hour.StartTime.Parse());
                    BcLink.ScheduleTimer.Remove(key, hour.EndTime.Parse().Add(TimeSpan.FromMinutes(1)));
                }
            }
            Hours.Clear();
        }

        public static void Update()
        {
            // Update sends with false, while the scheduled UpdateTime callback sends with true.
            BcLinkFunctions.Monitor.SendAsync(false);
        }

        private static void UpdateTime(ScheduleInfo info)
        {
            BcLinkFunctions.Monitor.SendAsync(true);
        }
        #endregion
    }
}
