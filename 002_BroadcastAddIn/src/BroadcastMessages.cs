/*
 * Holds only constant strings; those with {0} are composite format strings that need one argument,
 * while the rest are used as they stand.
 */
namespace Broadcast.AddIn
{
    /// <summary>
    /// Log texts of the add-in's start and stop, and the texts that report the RTD throttle
    /// interval.
    /// </summary>
    public static class BroadcastMessages
    {
        public const string StartedInitialized = "Broadcast add-in started.";
        public const string StartupComplete = "Broadcast add-in startup complete.";
        public const string OnConnection = "Broadcast add-in connected to Excel (mode {0}).";
        public const string BeginShutdown = "Broadcast add-in shutting down ({0}).";
        public const string StopAndFinalizaded = "Broadcast add-in stopped and finalized.";
        public const string PermissionNotAllowed = "Permission not allowed";
        public const string ErrorFunctionAssistantOpen = "Error opening the function assistant: ";

        /// <summary>
        /// These three texts split the throttle interval by sign: zero, above zero (in
        /// milliseconds, filling {0} of ThrottleInterval) and below zero.
        /// </summary>
        public const string ThrottleZero = "Throttling is off";
        public const string ThrottleInterval = "Throttling has been set to {0} milliseconds.";
        public const string ThrottleNegative = "Throttling is set to manual refresh.";
    }
}
