/*
 * A modal Windows Forms prompt collects one line of text from the user, optionally masked, and
 * returns whatever the text box holds when it closes. Callers on any thread can use
 * ShowDialogAsync, which moves onto the given control's UI thread before the static ShowDialog
 * creates, shows and disposes a fresh form. The instance ShowDialog loads title, message, initial
 * text and masking into the controls before showing. The class also holds small static helpers
 * that each pass a single call on to a framework, COM or timer API.
 */
using Broadcast.AddIn.Business;
using Broadcast.AddIn.Common;
using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Integration;
using Broadcast.AddIn.Properties;
using ExcelDna.ComInterop;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Broadcast.AddIn.Controls
{
  public partial class InputBox : Form
  {
    private IContainer components = null;
    private bool _usePasswordChar;
    private Panel buttonPanel;
    private Button btnOK;
    private Panel inputPanel;
    private TextBox txtInput;
    private Label lblMessage;

    public string Message
    {
      get
      {
        return lblMessage.Text;
      }
      set
      {
        lblMessage.Text = value;
      }
    }

    public string Title
    {
      get
      {
        return Text;
      }
      set
      {
        Text = value;
      }
    }

    public string Input
    {
      get
      {
        return txtInput.Text;
      }
      set
      {
        txtInput.Text = value;
      }
    }

    public bool UsePasswordChar
    {
      get
      {
        return _usePasswordChar;
      }
      set
      {
        _usePasswordChar = value;
        // Turning masking off sets char.MinValue, which the TextBox treats as no password
        // character, so typed text shows plainly.
        if (!_usePasswordChar)
          txtInput.PasswordChar = char.MinValue;
        else
          txtInput.PasswordChar = '●';
      }
    }

    public InputBox()
    {
      InitializeComponent();
    }

    public string ShowDialog(IWin32Window owner, string title, string message, string input = null, bool usePasswordChar = false)
    {
      // Null and empty input both reach the text box as an empty string.
      if (string.IsNullOrEmpty(input))
        input = string.Empty;
      Title = title;
      Message = message;
      Input = input;
      UsePasswordChar = usePasswordChar;
      BCTabInfo.Ⴐ<Form>(this, true, 499, 461);
      // The dialog result is ignored, so the caller gets the text box content however the dialog
      // was closed.
      base.ShowDialog(owner);
      return Input;
    }

    internal static string ShowDialog(string title, string message, bool usePasswordChar = false)
    {
      // The using block disposes the form only after the return expression has read its text.
      using (InputBox inputBox = new InputBox())
        return inputBox.ShowDialog((IWin32Window) null, title, message, string.Empty, usePasswordChar);
    }

    internal static string ShowDialogAsync(Control control, string title, string message, bool usePasswordChar = false)
    {
      // With a null control, or when already on the UI thread, the dialog is shown directly on the
      // calling thread.
      if (control != null && control.InvokeRequired)
      {
        ShowDialogDelegate showDialog = new ShowDialogDelegate(ShowDialog);
        // Invoke blocks until the UI thread has run the static ShowDialog, and returns its string
        // as object, hence the cast.
        return (string) control.Invoke(showDialog, title, message, usePasswordChar);
      }
      return ShowDialog(title, message, usePasswordChar);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      buttonPanel = new Panel();
      btnOK = new Button();
      inputPanel = new Panel();
      txtInput = new TextBox();
      lblMessage = new Label();
      buttonPanel.SuspendLayout();
      inputPanel.SuspendLayout();
      SuspendLayout();
      buttonPanel.Controls.Add(btnOK);
      buttonPanel.Dock = DockStyle.Bottom;
      buttonPanel.Location = new Point(0, 41);
      buttonPanel.Margin = new Padding(0);
      buttonPanel.Name = ContributorBaseBusiness.Ⴍ(null, 2119706472, 0);
      buttonPanel.Padding = new Padding(0, 0, 3, 0);
      buttonPanel.Size = new Size(239, 25);
      buttonPanel.TabIndex = 4;
      btnOK.DialogResult = DialogResult.OK;
      btnOK.Dock = DockStyle.Right;
      btnOK.Location = new Point(161, 0);
      btnOK.Name = RandomSubscriber.Ⴍ(14, 2, 584518212, 7);
      btnOK.Size = new Size(75, 25);
      btnOK.TabIndex = 1;
      btnOK.Text = RandomSubscriber.Ⴍ(30, 30, 584518481, 6);
      btnOK.UseVisualStyleBackColor = true;
      inputPanel.Controls.Add(txtInput);
      inputPanel.Controls.Add(lblMessage);
      inputPanel.Dock = DockStyle.Fill;
      inputPanel.Location = new Point(0, 0);
      inputPanel.Margin = new Padding(0);
      inputPanel.Name = EnumExtender.Ⴈ(null, 5, 1457448510, null);
      inputPanel.Padding = new Padding(3);
      inputPanel.Size = new Size(239, 41);
      inputPanel.TabIndex = 5;
      txtInput.Dock = DockStyle.Bottom;
      txtInput.Font = new Font(EnumExtender.Ⴈ(null, 4, 1457447437, null), 8.25f);
      txtInput.Location = new Point(3, 18);
      txtInput.Margin = new Padding(0);
      txtInput.Name = EnumExtender.Ⴈ(null, 4, 1457448502, null);
      txtInput.Size = new Size(233, 20);
      txtInput.TabIndex = 0;
      lblMessage.Dock = DockStyle.Top;
      lblMessage.Location = new Point(3, 3);
      lblMessage.Margin = new Padding(0);
      lblMessage.Name = FormulaBuilder.Ⴅ(3, 1282404040, 5, typeof (DynamicProperty));
      lblMessage.Size = new Size(233, 15);
      lblMessage.TabIndex = 0;
      AcceptButton = btnOK;
      AutoScaleDimensions = new SizeF(6f, 13f);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(239, 66);
      ControlBox = false;
      Controls.Add(inputPanel);
      Controls.Add(buttonPanel);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = Resources.Ⴍ(5, 238073534, 5);
      ShowIcon = false;
      ShowInTaskbar = false;
      SizeGripStyle = SizeGripStyle.Hide;
      Text = Resources.Ⴍ(8, 238073523, 1);
      TopMost = true;
      buttonPanel.ResumeLayout(false);
      inputPanel.ResumeLayout(false);
      inputPanel.PerformLayout();
      ResumeLayout(false);
    }

    internal static long GetLength(Stream stream)
    {
      return stream.Length;
    }

    internal static void CleanupComObjects()
    {
      // Releases runtime wrappers for COM objects no longer in use in the current context.
      Marshal.CleanupUnusedObjectsInCurrentContext();
    }

    internal static int Compare(StringComparer comparer, string x, string y)
    {
      return comparer.Compare(x, y);
    }

    internal static void SetSelectionStart(TextBoxBase textBox, int start)
    {
      textBox.SelectionStart = start;
    }

    internal static void SetSelected(ListBox listBox, int index, bool value)
    {
      listBox.SetSelected(index, value);
    }

    internal static string CombinePath(string path1, string path2)
    {
      return Path.Combine(path1, path2);
    }

    internal static void AddSnapshot(AESpcNET.ScheduleTimer timer, string name, int index, AESpcNET.SnapshotCallback callback)
    {
      timer.AddSnapshot(name, index, callback);
    }

    internal static void SetAutoSizeMode(DataGridViewColumn column, DataGridViewAutoSizeColumnMode mode)
    {
      column.AutoSizeMode = mode;
    }

    internal static FieldInfo GetField(Type type, string name)
    {
      return type.GetField(name);
    }

    internal static int Increment(ref int value)
    {
      // The increment is atomic, so concurrent callers each receive a distinct new value.
      return Interlocked.Increment(ref value);
    }

    internal static int RegisterComServer()
    {
      // Passes back the status code from ExcelDna's COM server registration unchanged.
      return ComServer.DllRegisterServer();
    }
  }
}
