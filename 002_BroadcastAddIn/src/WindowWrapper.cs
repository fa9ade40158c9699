/*
 * Wraps a raw window handle, given as an int or an IntPtr, as a Windows Forms IWin32Window.
 */
using System;

namespace Broadcast.AddIn
{
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        private IntPtr _hwnd;

        public IntPtr Handle { get { return _hwnd; } }

        /// <summary>
        /// The int is stored as an IntPtr with the same value.
        /// </summary>
        public WindowWrapper(int hwnd) { _hwnd = new IntPtr(hwnd); }

        public WindowWrapper(IntPtr handle) { _hwnd = handle; }
    }
}
