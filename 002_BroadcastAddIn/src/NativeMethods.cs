using System;
using System.Runtime.InteropServices;

namespace Broadcast.AddIn
{
    /// <summary>
    /// Windows desktop calls of the add-in (user32).
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        internal static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Returns the id of the thread that created the window and writes its process id.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        internal static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int processId);

        /// <summary>
        /// Whether the log window has been shown; a struct, so a listener's field needs no
        /// construction.
        /// </summary>
        internal struct LogDisplayState
        {
            public bool IsShown;
        }
    }
}
