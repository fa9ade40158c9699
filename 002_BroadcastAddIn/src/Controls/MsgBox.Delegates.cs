/*
 * Delegate shape of a message box call, returning the button chosen.
 */
using System.Windows.Forms;
namespace Broadcast.AddIn.Controls
{
    public static partial class MsgBox
    {
        public delegate DialogResult ShowDelegate(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
    }
}
