/*
 * Carries a window handle and a change kind as event data. The kind is either given directly or
 * translated from a WinEvent code, and IsSupportedWinEvent reports which codes that translation
 * covers.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using ExcelDna.Integration;
using System.Windows.Forms;

namespace Broadcast.IntelliSense
{
    public class WindowChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both fields are readonly, so they can only be set in the constructors.
        /// </summary>
        public readonly IntPtr WindowHandle;
        public readonly ChangeType Type;

        internal WindowChangedEventArgs(IntPtr windowHandle, ChangeType changeType)
        {
            this.WindowHandle = windowHandle;
            this.Type = changeType;
        }

        /// <summary>
        /// Maps five object WinEvents one-to-one onto ChangeType. Any other code matches no case,
        /// so Type keeps the enum's zero value.
        /// </summary>
        internal WindowChangedEventArgs(IntPtr windowHandle, WinEvent winEvent)
        {
            this.WindowHandle = windowHandle;

            switch (winEvent)
            {
                case WinEvent.EVENT_OBJECT_CREATE:
                    this.Type = ChangeType.Create;
                    break;

                case WinEvent.EVENT_OBJECT_DESTROY:
                    this.Type = ChangeType.Destroy;
                    break;

                case WinEvent.EVENT_OBJECT_FOCUS:
                    this.Type = ChangeType.Focus;
                    break;

                case WinEvent.EVENT_OBJECT_SHOW:
                    this.Type = ChangeType.Show;
                    break;

                case WinEvent.EVENT_OBJECT_HIDE:
                    this.Type = ChangeType.Hide;
                    break;
            }
        }

        /// <summary>
        /// Checks the same five codes the second constructor switches on, so a true result means
        /// that constructor will set a matching Type.
        /// </summary>
        internal static Boolean IsSupportedWinEvent(WinEvent winEvent)
        {
            return
                winEvent == WinEvent.EVENT_OBJECT_CREATE ||
                winEvent == WinEvent.EVENT_OBJECT_DESTROY ||
                winEvent == WinEvent.EVENT_OBJECT_FOCUS ||
                winEvent == WinEvent.EVENT_OBJECT_SHOW ||
                winEvent == WinEvent.EVENT_OBJECT_HIDE;
        }
    }
}
