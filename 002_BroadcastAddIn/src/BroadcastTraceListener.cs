/*
 * Routes System.Diagnostics tracing and Excel-DNA unhandled exceptions into a log written to a
 * file, the Excel-DNA log display window, or both. Every entry point (Write, WriteLine,
 * TraceEvent, Error and the two exception hooks) funnels into the LogLevel overload of
 * WriteInternal, which filters against the configured level. That overload then hands the message
 * to the string overload, which formats a timestamped line and sends it to the outputs chosen by
 * LogType. Initialize reads LogLevel, so the level must be set before calling it; it creates the
 * file writer, writes a system header and may subscribe to first-chance exceptions. Dispose writes
 * the last Win32 error and a filtered module list, unsubscribes and closes the writer, after which
 * all writes are ignored. Failures inside logging go to Log.Fault instead of being rethrown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using Broadcast.AddIn.Configuration;
using ExcelDna.Integration;
using ExcelDna.Logging;
using TraceListener = System.Diagnostics.TraceListener;

namespace Broadcast.AddIn
{
    /// <summary>
    /// Each instance registers its own Excel-DNA unhandled exception handler when it is
    /// constructed, so creating several instances registers several handlers.
    /// </summary>
    public class BroadcastTraceListener : TraceListener
    {
        #region Readonly & Static Fields

        private const string DefaultSource = "Broadcast.AddIn";
        private const string HeaderLog = " HEADER";
        private const string ModuleLog = " MODULE";
        /// <summary>
        /// Static, so it is shared by every instance; Error compares each exception's ToString
        /// against it and skips an exception identical to the last one logged, collapsing
        /// consecutive repeats.
        /// </summary>
        private static string _previousExceptionMessage;
        /// <summary>
        /// Static cache filled lazily by SysInfo and reused by all instances.
        /// </summary>
        private static SystemInfo _sysInfo;
        private LogLevel _logLevel;
        private LogType _logType;
        private LogFileWriter _writer = null;
        private bool _isDisposed;
        /// <summary>
        /// Only IsShown is used here: ShowDialog sets it once the display window has been queued
        /// for showing.
        /// </summary>
        private NativeMethods.LogDisplayState _logDisplayState;

        #endregion

        #region Constructors & Destructors

        public BroadcastTraceListener()
        {
            // Register an Unhandled Exception handler with Excel-DNA
            ExcelIntegration.RegisterUnhandledExceptionHandler(new UnhandledExceptionHandler(UnhandledException));
        }

        /// <summary>
        /// Runs once, before any instance or static member of this type is used, so BuildDetails
        /// has been initialized before WriteModuleList reads its module name properties.
        /// </summary>
        [SecuritySafeCritical]
        static BroadcastTraceListener()
        {
            BuildDetails.InitializeCommonProperties();
            _sysInfo = null;
        }

        #endregion

        #region Protected & Public Properties

        protected LogFileWriter Writer
        {
            get { return _writer; }
            set { _writer = value; }
        }

        /// <summary>
        /// Builds the SystemInfo on first access and returns the same object afterwards.
        /// </summary>
        protected static SystemInfo SysInfo
        {
            get
            {
                if (_sysInfo == null)
                {
                    _sysInfo = new SystemInfo();
                }

                return _sysInfo;
            }
        }

        public LogLevel LogLevel
        {
            get { return _logLevel; }
            set { _logLevel = value; }
        }

        public LogType LogType
        {
            get { return _logType; }
            set { _logType = value; }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
            private set { _isDisposed = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates the file writer before the header is written; if Initialize is never called,
        /// file output falls back to Log.Fault.
        /// </summary>
        public void Initialize()
        {
            _writer = new LogFileWriter();

            // Output the SCV Header
            WriteLogHeader();

            // The first-chance event fires for every exception thrown in the AppDomain, even ones
            // caught later, so it is hooked only at Error level or higher; Dispose removes the
            // handler again.
            if (_logLevel >= LogLevel.Error && AppDomain.CurrentDomain != null)
            {
                AppDomain.CurrentDomain.FirstChanceException += new EventHandler<FirstChanceExceptionEventArgs>(CurrentDomainFirstChanceException);
            }
        }

        /// <summary>
        /// Logged at Verbose; WriteInternal appends the newline itself, so Write and WriteLine both
        /// produce a single complete line.
        /// </summary>
        public override void Write(string message)
        {
            WriteInternal(DefaultSource, message, LogLevel.Verbose);
        }

        // New write method to allow specifying logLevel
        public void Write(string message, LogLevel logLevel)
        {
            // Lets a caller choose the level; the source name is the same as DefaultSource.
            WriteInternal("Broadcast.AddIn", message, logLevel);
        }

        public override void WriteLine(string message)
        {
            WriteInternal(DefaultSource, message, LogLevel.Verbose);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // An empty or null source is replaced so the source column is never blank.
            source = string.IsNullOrEmpty(source) ? "Broadcast.AddIn" : source;
            WriteInternal(source, message, GetLogLevel(eventType));
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            source = string.IsNullOrEmpty(source) ? DefaultSource : source;
            // Starts as the raw format string so that if formatting fails the unformatted text is
            // still logged; for example "{0} of {1}" with one argument throws FormatException,
            // Log.Fault records it, and "{0} of {1}" is written as is.
            object logMessage = format;

            try
            {
                if (args != null && args.Length > 0)
                    logMessage = string.Format(format, args);
            }
            catch (Exception ex)
            {
                Log.Fault(ex);
            }

            WriteInternal(source, logMessage as string, GetLogLevel(eventType));
        }

        /// <summary>
        /// Returns without writing when disposed, when the exception is null, or when its text
        /// matches the previous one; suppressCallStack writes plain ToString instead of
        /// StackTraceUtils.FormatStackTrace.
        /// </summary>
        public void Error(Exception exception, bool suppressCallStack = false)
        {
            if (this.IsDisposed)
            {
                return;
            }

            if (exception == null)
            {
                return;
            }

            if (String.Equals(exception.ToString(), _previousExceptionMessage))
            {
                return;
            }

            try
            {
                // Recorded before writing, so a repeat is skipped even if the write below throws.
                _previousExceptionMessage = exception.ToString();

                if (suppressCallStack)
                {
                    this.WriteInternal(DefaultSource, exception.ToString(), LogLevel.Error);
                }
                else
                {
                    this.WriteInternal(DefaultSource, StackTraceUtils.FormatStackTrace(exception), LogLevel.Error);
                }
            }
            catch (Exception exceptionHandling)
            {
                Log.Fault(exceptionHandling);
            }
        }

        /// <summary>
        /// Both Fail overloads go straight to Log.Fault, bypassing the level filter and LogType.
        /// </summary>
        public override void Fail(string message)
        {
            Log.Fault(message);
        }

        public override void Fail(string message, string detailMessage)
        {
            Log.Fault(message, detailMessage);
        }

        /// <summary>
        /// The module list and last error are written before the writer is closed and before
        /// IsDisposed is set, because WriteInternal drops everything once IsDisposed is true. Only
        /// the disposing path marks the instance disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                WriteLastCOMException();
                WriteModuleList();

                AppDomain.CurrentDomain.FirstChanceException -= CurrentDomainFirstChanceException;

                // Close the Log File Stream
                if (_writer != null)
                {
                    _writer.Dispose();
                }

                this.IsDisposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Filters out exception noise before logging: null exceptions, empty text, cancellations,
        /// exceptions whose text mentions a path under c:\Windows\Microsoft, and access-denied
        /// errors mentioning System.
        /// </summary>
        private void CurrentDomainFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            Exception exception = e.Exception;

            if (exception == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(exception.ToString()))
            {
                return;
            }

            if (exception is System.OperationCanceledException)
            {
                return;
            }

            // Why oh why do look ups against Framework resources fail?
            // why not just not load them? Strange thing to throw so
            // frequently. These message checks are very weak.

            if (exception.ToString().IndexOf("c:\\Windows\\Microsoft", StringComparison.OrdinalIgnoreCase) > -1)
            {
                return;
            }

            if (exception is System.UnauthorizedAccessException && exception.ToString().IndexOf("System", StringComparison.OrdinalIgnoreCase) > -1)
            {
                return;
            }

            // Wraps the exception so its text starts with "Unhandled: " and includes the inner
            // exception; it then goes through Error and its duplicate check.
            Error(new Exception("Unhandled: ", exception), false);
        }

        /// <summary>
        /// Reads the calling thread's last Win32 error code and logs nonzero values through
        /// Log.Error, not through this instance directly.
        /// </summary>
        private void WriteLastCOMException()
        {
            if (_logLevel == LogLevel.Off)
            {
                return;
            }

            try
            {
                // The code is logged twice: first as the exception GetExceptionForHR maps it to,
                // then as a Win32Exception built from the code read again below.
                int lastWin32Error = Marshal.GetLastWin32Error();

                if (lastWin32Error != 0)
                {
                    Log.Error(Marshal.GetExceptionForHR(lastWin32Error, IntPtr.Zero), false);
                }

                int hresult = Marshal.GetLastWin32Error();

                if (hresult != 0)
                {
                    Log.Error(new Win32Exception(hresult), false);
                }
            }
            catch (Exception exception)
            {
                Log.Fault(exception);
            }
        }

        /// <summary>
        /// Lists the loaded modules of the current process at shutdown, leaving out the framework
        /// and add-in's own modules.
        /// </summary>
        private void WriteModuleList()
        {
            if (_logLevel == LogLevel.Off)
            {
                // There is no need to bother getting the list as it is not going to be output.
                return;
            }

            try
            {
                Process process = System.Diagnostics.Process.GetCurrentProcess();

                foreach (ProcessModule processModule in process.Modules)
                {
                    string module = processModule.FileVersionInfo.CompanyName;
                    string fileName = processModule.FileName;

                    // A module is written only if its company name is empty or contains neither
                    // NetFrameworkModuleName nor BCObjectModuleName, and its file name is empty or
                    // does not contain BCAddInModuleName; matching is case-insensitive.
                    if ((string.IsNullOrEmpty(module) || (module.IndexOf(BuildDetails.NetFrameworkModuleName, StringComparison.OrdinalIgnoreCase) <= -1 && module.IndexOf(BuildDetails.BCObjectModuleName, StringComparison.OrdinalIgnoreCase) <= -1)) && (string.IsNullOrEmpty(fileName) || fileName.IndexOf(BuildDetails.BCAddInModuleName, StringComparison.OrdinalIgnoreCase) <= -1))
                    {
                        string message = string.Format(Properties.Resources.BroadcastTraceListener_ModuleList, processModule.FileVersionInfo.CompanyName, processModule.FileVersionInfo.FileDescription, processModule.FileVersionInfo.FileVersion, processModule.FileName);
                        // Uses the string overload with FaultLogName as the level text, so module
                        // lines skip the level filter and are written whenever logging is not Off;
                        // the source column shows the module name.
                        WriteInternal(processModule.ModuleName, message, Properties.Resources.FaultLogName);
                    }
                }
            }
            catch (Exception exception)
            {
              Log.Fault(exception);
            }
        }

        private void WriteLogHeader()
        {
            if (_logLevel == LogLevel.Off)
            {
                // There is no need to bother getting the SysInfo as it is not going to be output. It also takes a while to compute!
                return;
            }

            try
            {
                string header = string.Format(Properties.Resources.BroadcastTraceListener_Header, SysInfo.FullName, SysInfo.BitType, SysInfo.InstalledCultureName, SysInfo.ServicePack);

                // An empty level string becomes seven spaces after padding, and the string
                // overload skips the level filter, so header lines always appear when logging is
                // not Off.
                WriteInternal(DefaultSource, header, String.Empty);
                WriteInternal(DefaultSource, SysInfo.ArchitectureText, String.Empty);
                WriteInternal(DefaultSource, SysInfo.ExcelEdition, String.Empty);

                if (!SysInfo.ExcelUpToDate)
                {
                    WriteInternal(DefaultSource, SysInfo.ExcelOutDated, String.Empty);
                    WriteInternal(DefaultSource, SysInfo.ExcelLinkUpdate, String.Empty);
                }

                WriteInternal(DefaultSource, SysInfo.AssemblyInfo, String.Empty);

                if (!String.IsNullOrEmpty(SysInfo.FrameworkInfo))
                {
                    // Splitting on both CR and LF with RemoveEmptyEntries turns "\r\n" line ends
                    // into single breaks, so each framework line is logged separately with no
                    // blank entries.
                    string[] frameworks = SysInfo.FrameworkInfo.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string framework in frameworks)
                    {
                        WriteInternal(DefaultSource, framework, String.Empty);
                    }
                }
            }
            catch (Exception exception)
            {
              Log.Fault(exception);
            }
        }

        /// <summary>
        /// Critical maps to Error; any event type not listed keeps the Error default.
        /// </summary>
        private LogLevel GetLogLevel(TraceEventType eventType)
        {
            LogLevel logLevel = LogLevel.Error;

            switch (eventType)
            {
                case TraceEventType.Critical:
                case TraceEventType.Error:
                    logLevel = LogLevel.Error;
                    break;

                case TraceEventType.Information:
                case TraceEventType.Start:
                case TraceEventType.Stop:
                case TraceEventType.Suspend:
                case TraceEventType.Resume:
                case TraceEventType.Transfer:
                    logLevel = LogLevel.Info;
                    break;

                case TraceEventType.Verbose:
                    logLevel = LogLevel.Verbose;
                    break;

                case TraceEventType.Warning:
                    logLevel = LogLevel.Warning;
                    break;
            }

            return logLevel;
        }

        private void WriteInternal(string source, string message, LogLevel logLevel)
        {
            if (this.IsDisposed)
            {
                return;
            }

            // Messages whose level compares greater than the configured level are dropped, but an
            // Error message dropped this way is still passed to Log.Fault.
            if (_logLevel < logLevel)
            {
                if (logLevel == LogLevel.Error)
                {
                    Log.Fault(message);
                }

                return;
            }

            WriteInternal(source, message, logLevel.ToString());
        }

        private void WriteInternal(string source, string message, string logLevel)
        {
            if (this.IsDisposed)
            {
                return;
            }

            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            try
            {
                // Builds a level column at least seven characters wide: "Info" becomes "INFO",
                // then "INFO  ", then " INFO  "; "VERBOSE" already has seven characters and is
                // left unchanged.
                logLevel = logLevel.ToUpper().PadRight(6, ' ').PadLeft(7, ' ');

                // Fields are space-separated: local time in the current culture's format, level
                // column, process id, managed thread id, source, then the message.
                message = string.Format("{0} {1} {2} {3} {4} {5}",
                    DateTime.Now,
                    logLevel,
                    Process.GetCurrentProcess().Id,
                    Thread.CurrentThread.ManagedThreadId,
                    source,
                    message);

                message = message + Environment.NewLine;

                // Log the Result to the Screen
                if (LogType == LogType.All || LogType == LogType.Display)
                {
                    ShowDialog(message);
                }

                // Log the Result to the Log File
                if (LogType == LogType.All || LogType == LogType.File)
                {
                    // The writer is null if Initialize was never called; the line then goes to
                    // Log.Fault instead.
                    if (_writer != null)
                    {
                        _writer.Write(message);
                    }
                    else
                    {
                        Log.Fault(message);
                    }
                }
            }
            catch (Exception exception)
            {
              Log.Fault(exception);
            }
        }

        /// <summary>
        /// Registered with Excel-DNA in the constructor; the returned BroadcastError.Error is what
        /// Excel-DNA hands back to Excel in place of the failed function's result, and null is
        /// returned once disposed.
        /// </summary>
        private object UnhandledException(object exceptionObject)
        {
            if (this.IsDisposed)
            {
                return null;
            }

            Error(exceptionObject as Exception, false);
            return BroadcastError.Error;
        }

        private void ShowDialog(string message)
        {
            try
            {
                // QueueAsMacro runs Show later, when Excel can run macros; IsShown is set
                // immediately so later messages do not queue it again, and lines written before
                // the window appears are still passed to LogDisplay.
                if (!_logDisplayState.IsShown)
                {
                    ExcelAsyncUtil.QueueAsMacro(() => LogDisplay.Show());

                    _logDisplayState.IsShown = true;
                }

                // The message is passed as an argument to a "{0}" format so braces inside it are
                // not read as format items.
                LogDisplay.WriteLine("{0}", message);
            }
            catch (Exception exception)
            {
                Log.Fault(exception);
            }
        }

        #endregion
    }
}
