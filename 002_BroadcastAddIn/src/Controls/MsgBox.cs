/*
 * Shows Windows Forms message boxes on the default desktop, and lets code on any thread show one
 * by moving the call onto a control's UI thread.
 */
using System.Windows.Forms;
namespace Broadcast.AddIn.Controls
{
    public static partial class MsgBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
        }
        /// <summary>
        /// Blocks until the box is closed, even when called from another thread; returns
        /// DialogResult.None if control is null.
        /// </summary>
        public static DialogResult ShowAsync(Control control, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            DialogResult dialogResult = DialogResult.None;
            if (control != null)
            {
                if (!control.InvokeRequired)
                {
                    dialogResult = MsgBox.Show(text, caption, buttons, icon);
                }
                else
                {
                    MsgBox.ShowDelegate showDelegate = new MsgBox.ShowDelegate(MsgBox.Show);
                    // Invoke runs Show on the control's own thread, waits for it, and returns its
                    // result as an object that is cast back.
                    dialogResult = (DialogResult) control.Invoke(showDelegate, text, caption, buttons, icon);
                }
            }
            return dialogResult;
        }
    }
}
