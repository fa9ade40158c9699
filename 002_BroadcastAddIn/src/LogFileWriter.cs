/*
 * Collects log messages in memory, keyed by process id, and appends them to text files under the
 * roaming application data folder. Write adds a line to the current process's buffer and flushes
 * it once it grows large enough. A timer calls SaveAll every 120000 ms to flush every buffer.
 * Dispose stops the timer, flushes once more, then sets IsDisposed, after which writes and saves
 * do nothing. Exceptions in these steps go to Log.Fault instead of being thrown.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;
using Broadcast.AddIn.Configuration;

namespace Broadcast.AddIn
{
    public class LogFileWriter : IDisposable
    {
        private readonly Dictionary<int, StringBuilder> _processes;
        private Timer _timer;
        /// <summary>
        /// Resolved on first use and cached; an empty result is cached too, because only null
        /// triggers a reload.
        /// </summary>
        protected string DirPath { get { return _dirPath ?? (_dirPath = LoadDirPath()); } }
        private string _dirPath;
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// LoadDirPath trims the leading backslash, since Path.Combine would otherwise treat this
        /// as a rooted path and drop the application data folder.
        /// </summary>
        private const string BroadcastPath = @"\Fabrikam Media\Broadcast\logs\exceladdin";
        /// <summary>
        /// Also sets the flush threshold in Write: half of this value, 60000 characters.
        /// </summary>
        private static int MaxTimerSave = 120000;
        public LogFileWriter()
        {
            _timer = new Timer(SaveAll, null, MaxTimerSave, MaxTimerSave);
            _processes = new Dictionary<int, StringBuilder>();
        }

        public void Write(string message)
        {
            if (IsDisposed)
                return;

            if (null == message)
                return;

            try
            {
                lock (this)
                {
                    int pid = Process.GetCurrentProcess().Id;
                    StringBuilder sb;
                    if (!_processes.TryGetValue(pid, out sb))
                    {
                        sb = new StringBuilder();
                        _processes.Add(pid, sb);
                    }
                    sb.AppendLine(message);
                    // Example: a buffer holding 59990 characters plus a 20-character line reaches
                    // 60010, which is at least 60000, so it is flushed at once instead of waiting
                    // for the timer.
                    if (sb.Length >= (MaxTimerSave * 0.5))
                        SaveProcess(pid);
                }
            }
            catch (Exception err)
            {
                Log.Fault(err as Exception);
            }
        }

        public void SaveProcess(int pid)
        {
            if (IsDisposed)
                return;
            try
            {
                string message = string.Empty;
                StringBuilder sb = null;
                if (!_processes.TryGetValue(pid, out sb))
                    return;
                if (null == sb)
                    return;
                if (sb.Length == 0)
                    return;
                message = sb.ToString();
                sb.Clear();
                File.AppendAllText(GetFullFileName(), message);
            }
            catch (Exception err)
            {
                Log.Fault(err as Exception);
            }
        }

        public void SaveAll(object state = null)
        {
            if (IsDisposed)
                return;
            try
            {
                foreach (var entry in _processes)
                {
                    // Locking around each flush keeps Write from appending to a buffer while it is
                    // being copied and cleared.
                    lock (this)
                    {
                        SaveProcess(entry.Key);
                    }
                }
            }
            catch (Exception err)
            {
                Log.Fault(err as Exception);
            }
        }

        private string GetFullFileName()
        {
            return Path.Combine(DirPath,
                string.Format(CultureInfo.InvariantCulture,
                "{0}-{1}.txt"
                , DateTime.Now.ToTimestampFileName()
                , Process.GetCurrentProcess().Id));
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;

            // The timer is stopped before the final flush so no timer callback runs alongside it.
            // IsDisposed is set only afterwards, because SaveAll returns early once it is true.
            DisposeTimer();
            SaveAll();
            IsDisposed = true;
        }

        private void DisposeTimer()
        {
            try
            {
                if (null != _timer)
                {
                    // Stops further callbacks before the timer is disposed.
                    _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    _timer.Dispose();
                }
            }
            catch (Exception err)
            {
                Log.Fault(err as Exception);
            }
            finally
            {
                _timer = null;
            }
        }

        private string LoadDirPath()
        {
            if (IsDisposed)
                return string.Empty;
            // DoNotVerify returns the path even if the folder does not exist; the directory is
            // created below.
            object result = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
                    Environment.SpecialFolderOption.DoNotVerify) as string;
            // An empty return makes GetFullFileName produce a bare file name, relative to the
            // current directory.
            if (!(result as string).IsValidString())
                return string.Empty;
            result = Path.Combine((result as string) ?? string.Empty, BroadcastPath.TrimStart('\\'));
            if (!Directory.Exists(result as string))
                Directory.CreateDirectory(result as string);
            return result as string;
        }
    }
}
