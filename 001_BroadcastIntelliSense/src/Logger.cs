/*
 * Forwards formatted log messages, and exceptions as type name, message and stack trace, to the
 * trace source that TraceLogger.Initialize creates, each at its own event level. Messages are
 * dropped while that source is still null, and also when tracing throws.
 */
using System;
using System.Diagnostics;

namespace Broadcast.IntelliSense
{
    public static class Logger
    {
        public static void Verbose(string format, params object[] args)
        {
            Log(TraceEventType.Verbose, format, args);
        }

        public static void Info(string format, params object[] args)
        {
            Log(TraceEventType.Information, format, args);
        }

        public static void Warn(string format, params object[] args)
        {
            Log(TraceEventType.Warning, format, args);
        }

        public static void Error(Exception ex)
        {
            if (ex == null)
                return;

            Log(TraceEventType.Error, "{0}. {1}\nStack:\n{2}", ex.GetType().Name, ex.Message, ex.StackTrace);
        }

        static void Log(TraceEventType eventType, string format, params object[] args)
        {
            // Any exception from the trace source or its listeners is swallowed, so a logging call
            // never throws into its caller.
            try
            {
                if (TraceLogger.IntelliSenseTraceSource != null)
                    TraceLogger.IntelliSenseTraceSource.TraceEvent(eventType, 0, format, args);
            }
            catch
            {
            }
        }
    }
}
