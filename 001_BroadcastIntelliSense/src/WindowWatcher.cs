using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;

namespace Broadcast.IntelliSense
{
    /// <summary>
    /// The window changes the watchers act on. Numbered from 1, so that the default value is none of
    /// them.
    /// </summary>
    public enum ChangeType
    {
        Create = 1,
        Destroy,
        Focus,
        Show,
        Hide,
        Selection,
        ValueChange
    }

    /// <summary>
    /// The Windows accessibility events of the hook.
    /// </summary>
    public enum WinEvent : uint
    {
        EVENT_OBJECT_CREATE = 0x8000,
        EVENT_OBJECT_DESTROY = 0x8001,
        EVENT_OBJECT_SHOW = 0x8002,
        EVENT_OBJECT_HIDE = 0x8003,
        EVENT_OBJECT_FOCUS = 0x8005,
        EVENT_OBJECT_SELECTION = 0x8006,
        EVENT_OBJECT_VALUECHANGE = 0x800E
    }

    /// <summary>
    /// Hooks the window events of Excel's process on the thread that creates it (Excel's main
    /// thread, whose message loop delivers them) and hands them, sorted by window class, to the
    /// automation context.
    /// </summary>
    internal sealed class WindowWatcher : IDisposable
    {
        internal const string WindowWatcher_RunUIAutomation_Start_listening_for_Formula_and_Popup_on_managedThreadId__0_ = "WindowWatcher RunUIAutomation Start listening for Formula and Popup on managedThreadId {0}";

        private const string FormulaBarClass = "EXCEL<";
        private const string InCellEditClass = "EXCEL6";
        private const string PopupListClass = "__XLACOOUTER";
        private const uint WINEVENT_OUTOFCONTEXT = 0;

        private delegate void WinEventDelegate(IntPtr hWinEventHook, WinEvent eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);

        [DllImport("user32.dll")]
        private static extern IntPtr SetWinEventHook(WinEvent eventMin, WinEvent eventMax, IntPtr hmodWinEventProc, WinEventDelegate lpfnWinEventProc, uint idProcess, uint idThread, uint dwFlags);
        [DllImport("user32.dll")]
        private static extern bool UnhookWinEvent(IntPtr hWinEventHook);
        [DllImport("user32.dll")]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);
        [DllImport("user32.dll")]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        private readonly SynchronizationContext _syncContextAuto;
        // Kept in a field so the delegate that native code calls is not collected.
        private readonly WinEventDelegate _winEventProc;
        private IntPtr _hook;

        /// <summary>
        /// Events of the formula bar and of the in-cell edit window.
        /// </summary>
        public event EventHandler<WindowChangedEventArgs> FormulaEditWindowChanged;
        /// <summary>
        /// Events of the function list that pops up while a name is typed.
        /// </summary>
        public event EventHandler<WindowChangedEventArgs> PopupListWindowChanged;
        /// <summary>
        /// The focus went to another window than those.
        /// </summary>
        public event EventHandler<WindowChangedEventArgs> FocusChanged;

        public WindowWatcher(SynchronizationContext syncContextAuto)
        {
            _syncContextAuto = syncContextAuto;
            _winEventProc = OnWinEvent;
        }

        public bool TryInitialize()
        {
            _hook = SetWinEventHook(WinEvent.EVENT_OBJECT_CREATE, WinEvent.EVENT_OBJECT_VALUECHANGE, IntPtr.Zero, _winEventProc,
                                    (uint)Process.GetCurrentProcess().Id, 0, WINEVENT_OUTOFCONTEXT);
            return _hook != IntPtr.Zero;
        }

        public void Dispose()
        {
            if (_hook != IntPtr.Zero)
            {
                UnhookWinEvent(_hook);
                _hook = IntPtr.Zero;
            }
        }

        internal static string GetText(IntPtr hwnd)
        {
            var text = new StringBuilder(8192);
            GetWindowText(hwnd, text, text.Capacity);
            return text.ToString();
        }

        internal static Rect GetBounds(IntPtr hwnd)
        {
            RECT rect;
            if (!GetWindowRect(hwnd, out rect))
                return new Rect();
            return new Rect(rect.Left, rect.Top, Math.Max(0, rect.Right - rect.Left), Math.Max(0, rect.Bottom - rect.Top));
        }

        private void OnWinEvent(IntPtr hWinEventHook, WinEvent eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            WindowChangedEventArgs args;
            if (WindowChangedEventArgs.IsSupportedWinEvent(eventType))
                args = new WindowChangedEventArgs(hwnd, eventType);
            else if (eventType == WinEvent.EVENT_OBJECT_SELECTION)
                args = new WindowChangedEventArgs(hwnd, ChangeType.Selection);
            else if (eventType == WinEvent.EVENT_OBJECT_VALUECHANGE)
                args = new WindowChangedEventArgs(hwnd, ChangeType.ValueChange);
            else
                return;

            var className = new StringBuilder(256);
            GetClassName(hwnd, className, className.Capacity);

            EventHandler<WindowChangedEventArgs> handler;
            switch (className.ToString())
            {
                case FormulaBarClass:
                case InCellEditClass:
                    handler = FormulaEditWindowChanged;
                    break;
                case PopupListClass:
                    handler = PopupListWindowChanged;
                    break;
                default:
                    handler = args.Type == ChangeType.Focus ? FocusChanged : null;
                    break;
            }

            if (handler != null)
                _syncContextAuto.Post(state => handler(this, args), null);
        }
    }
}
