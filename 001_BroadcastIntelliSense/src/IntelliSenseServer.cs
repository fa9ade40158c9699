/*
 * Wires the IntelliSense pieces together. Register creates a Windows Forms synchronization
 * context, hands it to a new UIMonitor, builds the function provider, and connects both through an
 * IntelliSenseDisplay that reacts to the monitor's events. Refresh forwards to the provider, and
 * Dispose tears down the display's tooltips and then the monitor, once only. Failures in any of
 * these are logged rather than thrown.
 */
using System;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using ExcelDna.Integration;

namespace Broadcast.IntelliSense
{
    /// <summary>
    /// Hosts the UI monitor, the function provider and the IntelliSense tooltip display.
    /// </summary>
    public class IntelliSenseServer : IDisposable
    {
        #region Constructor, Destructor / Initialization, Cleanup

        public IntelliSenseServer()
        {
        }

        public void Register()
        {
            // Logging is set up first so that errors during construction can be reported.
            TraceLogger.Initialize();

            try
            {
                // If one of these constructors throws, the fields assigned after it stay null;
                // Refresh and Dispose check for null before use.
                _syncContextMain = new WindowsFormsSynchronizationContext();
                _uiMonitor = new UIMonitor(_syncContextMain);
                _provider = new IntelliSenseProvider();
                _display = new IntelliSenseDisplay(_uiMonitor, _provider);
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }

        public void Refresh()
        {
            try
            {
                if(_provider != null)
                    _provider.Refresh();
            }
            catch (Exception exception)
            {
                Logger.Error(exception as Exception);
            }
        }

        public void Dispose()
        {            
            // The Disposed flag makes repeat calls no-ops. It is set before cleanup, so a cleanup
            // that fails is not retried.
            if (this.Disposed == true)
                return;

            this.Disposed = true;

            try
            {
                // The provider is just released; the display's tooltip forms are disposed.
                _provider = null;
                if (_display != null)
                    _display.Dispose();
                _display = null;

                if (_uiMonitor != null)
                {
                    _uiMonitor.Dispose();
                    _uiMonitor = null;
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception as System.Exception);
            }
        }

        #endregion

        #region Fields

        private SynchronizationContext _syncContextMain;
        private UIMonitor _uiMonitor;
        private IntelliSenseProvider _provider;
        private IntelliSenseDisplay _display;

        public bool Disposed { get; set; }

        #endregion
    }
}
