/*
 * Lets the user edit a copy of the client configuration's hour list in a grid and write it back on
 * OK. The constructor builds the controls, initializes the grid, then binds a list of cloned hours
 * to it, so edits stay out of the configuration until saved. Saving replaces the configuration's
 * hours and saves them inside a TransactionList; any failure is logged and shown in a message box.
 * After a successful save the grid is unbound, HourManager is cleared and updated, and the dialog
 * closes.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.Windows.Forms;
using Broadcast.AddIn.Business;
using Broadcast.AddIn.Common;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Contributor;
using Broadcast.AddIn.Properties;
using Microsoft.VisualBasic;

#endregion

namespace Broadcast.AddIn.Controls
{
  public class HourDialog : BaseDialog
  {
    private IContainer components;
    private Button btnOk;

    private Contributor.BcLinkData.GridHolder hourControls = new Contributor.
      BcLinkData.GridHolder();
    public HourDialog()
    {
      InitializeComponent();
      // The grid object is only created in InitializeComponent above, so this call must come after
      // it.
      hourControls.Grid.InitializeComponent();
      LoadHourList();
    }

    public override string GetTopicId()
    {
      return "8dd5ec5c8205";
    }

    private void LoadHourList()
    {
      HourList = new BindingList<Hour>();
      // With no configuration the list stays empty and the grid is never bound to it.
      if (BcLink.ClientConfiguration == null)
      {
        return;
      }
      foreach (Hour item in BcLink.ClientConfiguration.Hours)
      {
        // Cloning keeps grid edits from changing the configured hours before OK.
        HourList.Add(item.Clone());
      }
      hourControls.Grid.DataSource = HourList;
    }

    private bool SaveHourList()
    {
      bool result = true;
      if (BcLink.ClientConfiguration == null)
      {
        return false;
      }
      try
      {
        using (TransactionList<Hour> transactionList = new TransactionList<Hour>(BcLink.ClientConfiguration.Hours))
        {
          BcLink.ClientConfiguration.Hours.Clear();
          BcLink.ClientConfiguration.Hours.AddRange(HourList);
          BcLink.ClientConfiguration.Save();
          // Commit is reached only if Clear, AddRange and Save all complete without throwing.
          transactionList.Commit();
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, false);
        result = false;
        string text = string.Empty;
        // With logging enabled the raw message and stack trace are shown; otherwise the exception
        // type picks a user-facing text.
        if (Log.Enabled)
        {
          text = ex.Message + Constants.vbNewLine + ex.StackTrace;
        }
        else
        {
          switch (ex)
          {
            case IOException _:
            case UnauthorizedAccessException _:
            case SecurityException _:
              text = MsgText.InsufficientPrivileges;
              break;
            case InvalidOperationException _:
              text = MsgText.DBInvalidOperation;
              break;
            default:
              text = MsgText.UnexpectedError + Constants.vbNewLine + MsgText.ContactSupport;
              break;
          }
        }
        MsgBox.ShowAsync(this, text, MsgText.ErrorHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
      return result;
    }

    private void btnOk_Click(object sender, EventArgs e)
    {
      // On a failed save the dialog stays open and the user's edits remain in the grid.
      if (SaveHourList())
      {
        HourList.Clear();
        HourList = null;
        hourControls.Grid.DataSource = null;
        HourManager.Clear();
        HourManager.Update();
        Close();
      }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
      Close();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      btnOk = new System.Windows.Forms.Button();
      hourControls.Label = new System.Windows.Forms.Label();
      pnlCommands = new System.Windows.Forms.FlowLayoutPanel();
      btnCancel = new System.Windows.Forms.Button();
      hourControls.Grid = new Broadcast.AddIn.Controls.HourGrid();
      pnlCommands.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)hourControls.Grid).BeginInit();
      SuspendLayout();
      btnOk.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      btnOk.Location = new System.Drawing.Point(185, 5);
      btnOk.Margin = new System.Windows.Forms.Padding(5);
      btnOk.Name = "btnOk";
      btnOk.Size = new System.Drawing.Size(87, 25);
      btnOk.TabIndex = 8;
      btnOk.Text = "OK";
      btnOk.UseVisualStyleBackColor = true;
      btnOk.Click += new System.EventHandler(btnOk_Click);
      hourControls.Label.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      hourControls.Label.Dock = System.Windows.Forms.DockStyle.Bottom;
      hourControls.Label.Location = new System.Drawing.Point(0, 229);
      hourControls.Label.Name = "label1";
      hourControls.Label.Size = new System.Drawing.Size(374, 2);
      hourControls.Label.TabIndex = 6;
      pnlCommands.Controls.Add(btnCancel);
      pnlCommands.Controls.Add(btnOk);
      pnlCommands.Dock = System.Windows.Forms.DockStyle.Bottom;
      pnlCommands.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
      pnlCommands.Location = new System.Drawing.Point(0, 231);
      pnlCommands.Name = "pnlCommands";
      pnlCommands.Size = new System.Drawing.Size(374, 35);
      pnlCommands.TabIndex = 5;
      btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      btnCancel.Location = new System.Drawing.Point(282, 5);
      btnCancel.Margin = new System.Windows.Forms.Padding(5);
      btnCancel.Name = "btnCancel";
      btnCancel.Size = new System.Drawing.Size(87, 25);
      btnCancel.TabIndex = 7;
      btnCancel.Text = "Cancel";
      btnCancel.UseVisualStyleBackColor = true;
      btnCancel.Click += new System.EventHandler(btnCancel_Click);
      hourControls.Grid.AllowUserToDeleteRows = false;
      hourControls.Grid.AllowUserToResizeRows = false;
      hourControls.Grid.BackgroundColor = System.Drawing.SystemColors.Window;
      hourControls.Grid.BorderStyle = System.Windows.Forms.BorderStyle.None;
      hourControls.Grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      hourControls.Grid.Dock = System.Windows.Forms.DockStyle.Fill;
      hourControls.Grid.Location = new System.Drawing.Point(0, 0);
      hourControls.Grid.Name = "hourGridList";
      hourControls.Grid.RowHeadersVisible = false;
      hourControls.Grid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
      hourControls.Grid.Size = new System.Drawing.Size(374, 229);
      hourControls.Grid.TabIndex = 7;
      AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      ClientSize = new System.Drawing.Size(374, 266);
      Controls.Add(hourControls.Grid);
      Controls.Add(hourControls.Label);
      Controls.Add(pnlCommands);
      Name = "HourDialog";
      Text = "Hours";
      pnlCommands.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)hourControls.Grid).EndInit();
      ResumeLayout(false);
    }
  }
}
