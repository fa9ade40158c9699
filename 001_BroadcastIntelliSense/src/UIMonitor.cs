/*
 * Watches for formula-edit and popup-list changes on a dedicated MTA thread and passes each change
 * on to the caller's main synchronization context. The constructor builds a single-thread context
 * and a window watcher, then starts a thread that creates the two watchers, subscribes to their
 * ControlChanged events and hands itself to the automation context. Each watcher event is
 * re-posted to the main context, so ControlChanged subscribers run there rather than on the
 * automation thread. Dispose tears down in order: the event handlers, then the window watcher,
 * then the two watchers through a job posted to the automation thread, and finally that context.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading;
using ExcelDna.Integration;

namespace Broadcast.IntelliSense
{
    public class UIMonitor : IDisposable
    {
        private FormulaEditWatcher _formulaEditWatcher;
        private PopupListWatcher _popupListWatcher;
        private WindowWatcher _windowWatcher;
        /// <summary>
        /// Work queue for the automation thread; RunUIAutomation runs it and DisposeAutomation
        /// posts the final cleanup to it.
        /// </summary>
        private SingleThreadSynchronizationContext _automationContext;
        /// <summary>
        /// Context supplied by the caller; every ControlChanged raise is posted here.
        /// </summary>
        private SynchronizationContext _mainContext;

        public event EventHandler<ControlChangedEventArgs> ControlChanged;

        public UIMonitor(SynchronizationContext syncMain)
        {
            Logger.Verbose(ControlChangedEventArgs.ControlChangedEventArgs_UIMonitor_Thread_Started_on_ManagedThreadId__0_, Thread.CurrentThread.ManagedThreadId.ToString());
            _mainContext = syncMain;

            _automationContext = new SingleThreadSynchronizationContext();

            _windowWatcher = new WindowWatcher(_automationContext);
            // The window watcher is created on the calling thread before the automation thread
            // starts, so it already exists when RunUIAutomation passes it to the other watchers.
            _windowWatcher.TryInitialize();

            // start everything running on the dedicated thread, protected by this monitor
            var uiThread = new Thread(RunUIAutomation);
            uiThread.SetApartmentState(ApartmentState.MTA);

            uiThread.Start();

            Logger.Verbose(ControlChangedEventArgs.ControlChangedEventArgs_UIMonitor_Constructor_finished_on_managedThreadId__0_, Thread.CurrentThread.ManagedThreadId.ToString());

        }

        public bool Disposed { get; private set; }

        public void Dispose()
        {
            // A repeated Dispose call returns here, so teardown runs at most once.
            if (Disposed)
            {
                return;
            }

            Disposed = true;

            ExcelUtils.DisposeEvent(ref ControlChanged);

            if (_windowWatcher != null)
            {
                // clean up the listeners
                _windowWatcher.Dispose();
                _windowWatcher = null;
            }

            DisposeAutomation();
        }


        private void DisposeAutomation()
        {
            // kill the automation
            if (_automationContext != null)
            {
                // silently snuffs all future commands
                _automationContext.Post(
                    (param) =>
                        {
                            try
                            {
                                if (_formulaEditWatcher != null)
                                {
                                    _formulaEditWatcher.Dispose();
                                    _formulaEditWatcher = null;
                                }

                                if (_popupListWatcher != null)
                                {
                                    _popupListWatcher.Dispose();
                                }

                                _popupListWatcher = null;
                            }
                            catch
                            {
                            }
                        },
                    null);

                _automationContext.Dispose();
                _automationContext = null;
            }
        }

        // this method will be hosted in the dedicated automation thread, used to  watch for AutoComplete, Tooltip and Argument windows
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private void RunUIAutomation()
        {
            try
            {
                Logger.Verbose(ControlChangedEventArgs.ControlChangedEventArgs_UIMonitor_RunUIAutomation_on_ManagedThreadId__0_, Thread.CurrentThread.ManagedThreadId.ToString());
                // These watchers are created on the automation thread itself, the same thread the
                // automation context runs on.
                _formulaEditWatcher = new FormulaEditWatcher(_windowWatcher, _automationContext);
                _popupListWatcher = new PopupListWatcher(_windowWatcher, _automationContext);

                _popupListWatcher.ControlChanged += WatcherControlChanged;
                _formulaEditWatcher.ControlChanged += WatcherControlChanged;

                Logger.Verbose(WindowWatcher.WindowWatcher_RunUIAutomation_Start_listening_for_Formula_and_Popup_on_managedThreadId__0_, Thread.CurrentThread.ManagedThreadId.ToString());

                // Hands this thread to the automation context to run its posted work; any
                // exception from the setup above or from this call is logged and the thread then
                // exits.
                _automationContext.RunOnCurrentThread();
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        private void WatcherControlChanged(object sender, ControlChangedEventArgs args)
        {
            OnControlChanged(args);
        }

        private void OnControlChanged(ControlChangedEventArgs args)
        {
            // The handler is read into a local inside the posted callback, so an unsubscribe
            // between the null check and the call cannot leave it null.
            _mainContext.Post(eventArgs =>
            {
                var handler = ControlChanged;
                if (handler != null)
                    handler(this, eventArgs as ControlChangedEventArgs);
            }, args);
        }
    }
}
