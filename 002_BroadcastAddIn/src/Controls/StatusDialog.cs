/*
 * Binds BcLink's shared status collection to the grid and keeps the gauge in step with BcLink's
 * connection state. The constructor sets the collection's sync context before binding it, reads
 * the current connection once, then subscribes to ConnectionChanged for later changes. Dispose
 * undoes all three, so neither the shared collection nor the event keeps a reference to a closed
 * dialog. Copy puts the grid's rows on the clipboard, and Save writes the grid's text to a file
 * the user picks.
 */
#region Using directives

using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Broadcast.AddIn.Contributor;

#endregion

namespace Broadcast.AddIn.Controls
{
  /// <summary>
  /// Shows the link's status history, newest first, as it grows, with a gauge of the connection
  /// state; the history can be copied or saved to a text file.
  /// </summary>
  public class StatusDialog : BaseDialog
  {
    public StatusDialog()
    {
      InitializeComponent();
      dgvMain.InitializeComponent();
      // Status rows are added on the quote client's threads; with the context set, the list
      // raises its changes on this dialog's thread.
      BcLink.StatusCollection.SyncContext = SynchronizationContext.Current;
      dgvMain.DataSource = BcLink.StatusCollection;
      GaugeControl.Connected = BcLink.Connection == BcLinkConnectionStatus.Connected;
      BcLink.ConnectionChanged += BcLinkConnectionChanged;
    }

    private void BcLinkConnectionChanged(BcLinkConnectionStatus connectionStatus)
    {
      // A change that arrives after the dialog is disposed is dropped, because invoking on a
      // disposed form would throw.
      if (IsDisposed)
      {
        return;
      }
      // ConnectionChanged can be raised on another thread. BeginInvoke queues this same handler on
      // the UI thread without blocking the raiser, and that second call then takes the direct
      // path.
      if (InvokeRequired)
      {
        BeginInvoke(new ConnectionChangedHandler(BcLinkConnectionChanged), connectionStatus);
        return;
      }
      GaugeControl.Connected = connectionStatus == BcLinkConnectionStatus.Connected;
    }

    private void btnCopy_Click(object sender, EventArgs e)
    {
      dgvMain.SetClipboardContent(true);
    }

    private void btnSave_Click(object sender, EventArgs e)
    {
      using (SaveFileDialog saveFileDialog = new SaveFileDialog())
      {
        saveFileDialog.Filter = "Text (*.txt)|*.txt|All (*.*)|*.*";
        saveFileDialog.FileName = "status.txt";
        if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
        {
          return;
        }
        try
        {
          File.WriteAllText(saveFileDialog.FileName, dgvMain.GetData(true));
        }
        catch (Exception ex)
        {
          // A failed write is logged and shown as a message, and the dialog stays open so the user
          // can try another file.
          Log.Error(ex, false);
          MsgBox.ShowAsync(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
      }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
      Close();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The collection outlives the dialog, so it is unbound and raises its changes on the
        // adding thread again.
        BcLink.ConnectionChanged -= BcLinkConnectionChanged;
        BcLink.StatusCollection.SyncContext = null;
        dgvMain.DataSource = null;
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      pnlMain = new System.Windows.Forms.Panel();
      dgvMain = new Broadcast.AddIn.Controls.StatusGrid();
      sepCommands = new System.Windows.Forms.Label();
      flpCommands = new System.Windows.Forms.FlowLayoutPanel();
      btnCancel = new System.Windows.Forms.Button();
      btnSave = new System.Windows.Forms.Button();
      btnCopy = new System.Windows.Forms.Button();
      GaugeControl = new Broadcast.AddIn.Controls.GaugeControl();
      pnlMain.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)dgvMain).BeginInit();
      flpCommands.SuspendLayout();
      SuspendLayout();
      pnlMain.Controls.Add(dgvMain);
      pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
      pnlMain.Name = "pnlMain";
      pnlMain.TabIndex = 0;
      dgvMain.Dock = System.Windows.Forms.DockStyle.Fill;
      dgvMain.Name = "dgvMain";
      dgvMain.TabIndex = 0;
      sepCommands.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      sepCommands.Dock = System.Windows.Forms.DockStyle.Bottom;
      sepCommands.Name = "sepCommands";
      sepCommands.Size = new System.Drawing.Size(596, 2);
      flpCommands.Controls.Add(btnCancel);
      flpCommands.Controls.Add(btnSave);
      flpCommands.Controls.Add(btnCopy);
      flpCommands.Controls.Add(GaugeControl);
      flpCommands.Dock = System.Windows.Forms.DockStyle.Bottom;
      flpCommands.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
      flpCommands.Name = "flpCommands";
      flpCommands.Size = new System.Drawing.Size(596, 35);
      flpCommands.TabIndex = 1;
      btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      btnCancel.Margin = new System.Windows.Forms.Padding(5);
      btnCancel.Name = "btnCancel";
      btnCancel.Size = new System.Drawing.Size(87, 25);
      btnCancel.TabIndex = 2;
      btnCancel.Text = "Close";
      btnCancel.UseVisualStyleBackColor = true;
      btnCancel.Click += new System.EventHandler(btnCancel_Click);
      btnSave.Margin = new System.Windows.Forms.Padding(5);
      btnSave.Name = "btnSave";
      btnSave.Size = new System.Drawing.Size(87, 25);
      btnSave.TabIndex = 1;
      btnSave.Text = "Save...";
      btnSave.UseVisualStyleBackColor = true;
      btnSave.Click += new System.EventHandler(btnSave_Click);
      btnCopy.Margin = new System.Windows.Forms.Padding(5);
      btnCopy.Name = "btnCopy";
      btnCopy.Size = new System.Drawing.Size(87, 25);
      btnCopy.TabIndex = 0;
      btnCopy.Text = "Copy";
      btnCopy.UseVisualStyleBackColor = true;
      btnCopy.Click += new System.EventHandler(btnCopy_Click);
      GaugeControl.Margin = new System.Windows.Forms.Padding(5);
      GaugeControl.Name = "GaugeControl";
      CancelButton = btnCancel;
      AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      ClientSize = new System.Drawing.Size(596, 400);
      Controls.Add(pnlMain);
      Controls.Add(sepCommands);
      Controls.Add(flpCommands);
      FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
      Name = "StatusDialog";
      Text = "Status";
      pnlMain.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)dgvMain).EndInit();
      flpCommands.ResumeLayout(false);
      ResumeLayout(false);
    }
  }
}
