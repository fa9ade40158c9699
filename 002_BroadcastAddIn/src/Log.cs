using System;
using System.Diagnostics;
using System.Reflection;

namespace Broadcast.AddIn
{
    /// <summary>
    /// The add-in's logger. Initialize builds the BroadcastTraceListener with the level and type of
    /// the client configuration; every call before Initialize or after Dispose is dropped. Fault is
    /// the last resort for errors of the logging itself, so it never goes back to the listener.
    /// </summary>
    public static class Log
    {
        private static BroadcastTraceListener _listener;

        /// <summary>
        /// True while a listener is running with a level other than Off.
        /// </summary>
        public static bool Enabled
        {
            get { return _listener != null && _listener.LogLevel > LogLevel.Off; }
        }

        /// <summary>
        /// Add-in name, version and bitness, for example "Broadcast.AddIn 1.0.0.0 (64-bit)".
        /// </summary>
        public static string FriendlyNameFull
        {
            get
            {
                AssemblyName name = typeof(Log).Assembly.GetName();
                return string.Format("{0} {1} ({2})", name.Name, name.Version, Environment.Is64BitProcess ? "64-bit" : "32-bit");
            }
        }

        public static void Initialize()
        {
            if (_listener != null)
            {
                return;
            }

            BroadcastTraceListener listener = new BroadcastTraceListener();

            if (Service.ClientConfiguration != null && Service.ClientConfiguration.Log != null)
            {
                listener.LogLevel = Service.ClientConfiguration.Log.LogLevel;
                listener.LogType = Service.ClientConfiguration.Log.LogType;
            }

            listener.Initialize();
            _listener = listener;
        }

        public static void Dispose()
        {
            BroadcastTraceListener listener = _listener;
            _listener = null;

            if (listener != null)
            {
                listener.Dispose();
            }
        }

        public static void SetLogType(LogType logType)
        {
            if (_listener != null)
            {
                _listener.LogType = logType;
            }
        }

        /// <summary>
        /// Returns the text BCDIAG shows in its cell.
        /// </summary>
        public static string SetLogLevel(LogLevel logLevel)
        {
            if (_listener == null)
            {
                return string.Empty;
            }

            _listener.LogLevel = logLevel;
            return string.Format("LogLevel={0}; LogType={1}", _listener.LogLevel, _listener.LogType);
        }

        public static void Error(Exception exception, bool silently = false)
        {
            if (_listener != null)
            {
                _listener.Error(exception, silently);
            }
        }

        public static void Error(string message, Exception exception, bool silently = false)
        {
            Write(TraceEventType.Error, message, null);
            Error(exception, silently);
        }

        public static void Warning(string format, params object[] args)
        {
            Write(TraceEventType.Warning, format, args);
        }

        public static void Info(string format, params object[] args)
        {
            Write(TraceEventType.Information, format, args);
        }

        public static void Verbose(string format, params object[] args)
        {
            Write(TraceEventType.Verbose, format, args);
        }

        public static void Fault(Exception exception)
        {
            Fault(exception != null ? exception.ToString() : null);
        }

        public static void Fault(string message)
        {
            Trace.WriteLine(message, "Broadcast.AddIn");
        }

        public static void Fault(string message, string detailMessage)
        {
            Fault(message + Environment.NewLine + detailMessage);
        }

        /// <summary>
        /// Hidden string (see DEVELOPERS.md): declared, not decoded.
        /// </summary>
        internal static string Ⴃ(int a, int b, int c)
        {
            return null;
        }

        private static void Write(TraceEventType eventType, string format, object[] args)
        {
            if (_listener != null)
            {
                _listener.TraceEvent(null, null, eventType, 0, format, args);
            }
        }
    }
}
