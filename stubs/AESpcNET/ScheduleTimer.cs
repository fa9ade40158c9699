// Stand-in for the vendor's quote client library: the schedule timer of the contributor link, which keeps the
// server's clock (this machine's clock plus settings.ini ServerTimeOffsetMinutes of the client's data folder)
// and fires time-of-day schedules and every-N-minutes snapshot subscriptions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AESpcNET
{
    public delegate void ServerDateTimeCallback(DateTime serverDateTime);
    public delegate void SnapshotCallback(SnapshotInfo info);
    public delegate void ScheduleCallback(ScheduleInfo info);

    public class ScheduleInfo
    {
    }

    public class SnapshotInfo
    {
        public string Symbol { get; internal set; }
        /// <summary>The subscription's interval in minutes.</summary>
        public int Values { get; internal set; }
    }

    public class ScheduleTimer : IDisposable
    {
        private readonly Action<Exception> _errorCallback;
        private readonly TimeSpan _offset;
        private readonly List<Tuple<string, TimeSpan, ScheduleCallback>> _schedules = new List<Tuple<string, TimeSpan, ScheduleCallback>>();
        private readonly List<Tuple<string, int, SnapshotCallback>> _snapshots = new List<Tuple<string, int, SnapshotCallback>>();
        private Timer _timer;
        private DateTime _lastMinute;
        private volatile bool _disposed;

        public ScheduleTimer(ISimpleProtocolClient spClient, Action<Exception> errorCallback)
        {
            _errorCallback = errorCallback;
            var client = spClient as SimpleProtocolClient;
            double minutes;
            if (client != null && double.TryParse(client.Data.Setting("ServerTimeOffsetMinutes", "0"), out minutes))
                _offset = TimeSpan.FromMinutes(minutes);
        }

        public ServerDateTimeCallback ServerTimeCallback { get; set; }

        /// <summary>The server time of the last tick (DateTime.MinValue before the first).</summary>
        public DateTime UpdateTime { get; private set; }

        /// <summary>Ticks at once and then at the start of every minute.</summary>
        public void Start()
        {
            if (_disposed || _timer != null) return;
            _timer = new Timer(Tick, null, 0, 1000);
        }

        public void AddSchedule(string key, TimeSpan time, ScheduleCallback callback)
        {
            lock (_schedules) _schedules.Add(Tuple.Create(key, Minute(time), callback));
        }

        public void Remove(string key, TimeSpan time)
        {
            lock (_schedules) _schedules.RemoveAll(s => s.Item1 == key && s.Item2 == Minute(time));
        }

        public void Subscribe(string topic, int minutes, SnapshotCallback callback)
        {
            lock (_snapshots) _snapshots.Add(Tuple.Create(topic, minutes, callback));
        }

        public void Unsubscribe(string topic, int minutes)
        {
            lock (_snapshots) _snapshots.RemoveAll(s => s.Item1 == topic && s.Item2 == minutes);
        }

        public void AddSnapshot(string name, int index, SnapshotCallback callback)
        {
            Subscribe(name, index, callback);
        }

        public void Dispose()
        {
            _disposed = true;
            if (_timer != null) _timer.Dispose();
        }

        private static TimeSpan Minute(TimeSpan time)
        {
            return TimeSpan.FromMinutes(Math.Floor(time.TotalMinutes) % (24 * 60));
        }

        private void Tick(object state)
        {
            var now = DateTime.Now + _offset;
            var minute = now.Date.AddMinutes(Math.Floor(now.TimeOfDay.TotalMinutes));
            if (_disposed || minute == _lastMinute) return;
            var first = _lastMinute == DateTime.MinValue;
            _lastMinute = minute;
            UpdateTime = now;
            try
            {
                var serverTime = ServerTimeCallback;
                if (serverTime != null) serverTime(now);
                if (first) return;
                List<Tuple<string, TimeSpan, ScheduleCallback>> schedules;
                lock (_schedules) schedules = _schedules.Where(s => s.Item2 == minute.TimeOfDay).ToList();
                foreach (var s in schedules.Where(s => !_disposed && s.Item3 != null))
                    s.Item3(new ScheduleInfo());
                List<Tuple<string, int, SnapshotCallback>> snapshots;
                var minuteOfDay = (int)minute.TimeOfDay.TotalMinutes;
                lock (_snapshots) snapshots = _snapshots.Where(s => s.Item2 > 0 && minuteOfDay % s.Item2 == 0).ToList();
                foreach (var s in snapshots.Where(s => !_disposed && s.Item3 != null))
                    s.Item3(new SnapshotInfo { Symbol = s.Item1, Values = s.Item2 });
            }
            catch (Exception ex)
            {
                if (!_disposed && _errorCallback != null) _errorCallback(ex);
            }
        }
    }
}
