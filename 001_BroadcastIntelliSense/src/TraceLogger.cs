/*
 * Creates, once, the trace source that Logger writes to. It reads the static list of trace sources
 * inside TraceSource by reflection and, when the first entry is still alive, copies its switch
 * level and listeners. Otherwise it falls back to a source at Warning level.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Broadcast.IntelliSense
{
    internal sealed class TraceLogger
    {
        const string TraceSourceName = "Broadcast.IntelliSense";
        private static volatile bool _loggingInitialized;

        internal static TraceSource IntelliSenseTraceSource;

        public static void Initialize()
        {
            if (_loggingInitialized)
                return;

            // The flag is set before the work, so an attempt that fails is not retried.
            _loggingInitialized = true;
            try
            {
                var sources = GetInstanceField(typeof(TraceSource), null, "tracesources") as List<WeakReference>;

                TraceSource source = null;
                if (sources != null && sources.Count > 0)
                    source = sources[0].Target as TraceSource;

                if (source != null)
                {
                    IntelliSenseTraceSource = new TraceSource(TraceSourceName, source.Switch.Level);

                    IntelliSenseTraceSource.Listeners.AddRange(source.Listeners);
                }

                // Covers a missing or empty registry as well as a first entry that has been
                // collected.
                if (IntelliSenseTraceSource == null)
                    IntelliSenseTraceSource = new TraceSource(TraceSourceName, SourceLevels.Warning);
            }
            catch (Exception) { }
        }

        static object GetInstanceField(Type type, object instance, string fieldName)
        {
            // Static is included because the registry is a field of the type itself, read with a
            // null instance.
            const BindingFlags BindFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var field = type.GetField(fieldName, BindFlags);

            // If the field is absent there is no registry to read, and Initialize falls back.
            return field != null ? field.GetValue(instance) : null;
        }
    }
}
