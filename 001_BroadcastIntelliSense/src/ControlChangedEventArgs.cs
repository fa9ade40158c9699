namespace Broadcast.IntelliSense
{
    /// <summary>
    /// The changes the formula edit and popup list watchers report.
    /// </summary>
    public enum ControlChangeType
    {
        FormulaStart,
        FormulaTextChanged,
        FormulaEnd,
        ListShow,
        ListItemChanged,
        ListHide
    }

    public partial class ControlChangedEventArgs
    {
        internal const string ControlChangedEventArgs_UIMonitor_Thread_Started_on_ManagedThreadId__0_ = "UIMonitor Thread Started on ManagedThreadId {0}";
        internal const string ControlChangedEventArgs_UIMonitor_Constructor_finished_on_managedThreadId__0_ = "UIMonitor Constructor finished on managedThreadId {0}";
        internal const string ControlChangedEventArgs_UIMonitor_RunUIAutomation_on_ManagedThreadId__0_ = "UIMonitor RunUIAutomation on ManagedThreadId {0}";
    }
}
