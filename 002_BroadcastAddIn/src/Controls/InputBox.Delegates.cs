/*
 * Delegate shape of an input box call: title, message and password masking, returning the text.
 */
namespace Broadcast.AddIn.Controls
{
  public partial class InputBox
  {
    internal delegate string ShowDialogDelegate(string title, string message, bool usePasswordChar);
  }
}
