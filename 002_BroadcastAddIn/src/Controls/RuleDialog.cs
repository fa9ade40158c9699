/*
 * Edits the configured rules on a working copy: each rule is cloned into a binding list that the
 * grid shows, so Cancel leaves the configuration untouched. OK replaces the configuration's rule
 * list with the copy and saves it. Only on success does it clear and rebuild the rule manager and
 * close; a failed save shows a message chosen by the exception type.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.Windows.Forms;
using Broadcast.AddIn.Common;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Contributor;
using Microsoft.VisualBasic;

#endregion

namespace Broadcast.AddIn.Controls
{
  public class RuleDialog : BaseDialog
  {
    /// <summary>
    /// The part of a configured rule that the rule grid edits through combo boxes.
    /// </summary>
    public class Rule
    {
      public ValueType ValueType { get; set; }

      public ComparerType InitialComparer { get; set; }

      public ComparerType FinalComparer { get; set; }
    }

    /// <summary>
    /// Holds the clones made in LoadRuleList; the grid edits these until OK.
    /// </summary>
    private BindingList<Configuration.Rule> RuleList;
    private RuleGrid ruleGridList;

    public RuleDialog()
    {
      InitializeComponent();
      // The grid is set up before LoadRuleList binds its data source.
      ruleGridList.InitializeComponent();
      LoadRuleList();
    }

    private void LoadRuleList()
    {
      RuleList = new BindingList<Configuration.Rule>();
      // With no client configuration the grid gets no data source and stays empty, and
      // SaveRuleList later returns false, so OK leaves the dialog open.
      if (BcLink.ClientConfiguration == null)
      {
        return;
      }
      foreach (Configuration.Rule item in BcLink.ClientConfiguration.Rules)
      {
        RuleList.Add(item.Clone());
      }
      ruleGridList.DataSource = RuleList;
    }

    private bool SaveRuleList()
    {
      bool result = true;
      if (BcLink.ClientConfiguration == null)
      {
        return false;
      }
      try
      {
        // Commit is reached only after Save returns, so a failed save puts the old rules back.
        using (TransactionList<Configuration.Rule> transactionList = new TransactionList<Configuration.Rule>(BcLink.ClientConfiguration.Rules))
        {
          BcLink.ClientConfiguration.Rules.Clear();
          BcLink.ClientConfiguration.Rules.AddRange(RuleList);
          BcLink.ClientConfiguration.Save();
          transactionList.Commit();
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, false);
        result = false;
        string text;
        // With logging on, the raw message and stack trace are shown. Otherwise IO, access and
        // security failures read as missing privileges, invalid operations get their own text, and
        // anything else gets a generic one.
        if (Log.Enabled)
        {
          text = ex.Message + Constants.vbNewLine + ex.StackTrace;
        }
        else if (ex is IOException || ex is UnauthorizedAccessException || ex is SecurityException)
        {
          text = MsgText.InsufficientPrivileges;
        }
        else if (ex is InvalidOperationException)
        {
          text = MsgText.DBInvalidOperation;
        }
        else
        {
          text = MsgText.UnexpectedError + Constants.vbNewLine + MsgText.ContactSupport;
        }
        MsgBox.ShowAsync(this, text, MsgText.ErrorHeading, MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
      return result;
    }

    private void btnOk_Click(object sender, EventArgs e)
    {
      // The dialog closes only when saving succeeded; the rule cache is then rebuilt from the new
      // list and the monitored values are checked again.
      if (SaveRuleList())
      {
        RuleList.Clear();
        RuleList = null;
        ruleGridList.DataSource = null;
        RuleManager.Clear();
        RuleManager.Update();
        Close();
      }
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
      Close();
    }

    private void InitializeComponent()
    {
      btnOk = new System.Windows.Forms.Button();
      sepCommands = new System.Windows.Forms.Label();
      pnlCommands = new System.Windows.Forms.FlowLayoutPanel();
      btnCancel = new System.Windows.Forms.Button();
      ruleGridList = new Broadcast.AddIn.Controls.RuleGrid();
      pnlCommands.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)ruleGridList).BeginInit();
      SuspendLayout();
      btnOk.Margin = new System.Windows.Forms.Padding(5);
      btnOk.Name = "btnOk";
      btnOk.Size = new System.Drawing.Size(87, 25);
      btnOk.TabIndex = 8;
      btnOk.Text = "OK";
      btnOk.UseVisualStyleBackColor = true;
      btnOk.Click += new System.EventHandler(btnOk_Click);
      sepCommands.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      sepCommands.Dock = System.Windows.Forms.DockStyle.Bottom;
      sepCommands.Name = "sepCommands";
      sepCommands.Size = new System.Drawing.Size(720, 2);
      sepCommands.TabIndex = 6;
      pnlCommands.Controls.Add(btnCancel);
      pnlCommands.Controls.Add(btnOk);
      pnlCommands.Dock = System.Windows.Forms.DockStyle.Bottom;
      pnlCommands.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
      pnlCommands.Name = "pnlCommands";
      pnlCommands.Size = new System.Drawing.Size(720, 35);
      pnlCommands.TabIndex = 5;
      btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      btnCancel.Margin = new System.Windows.Forms.Padding(5);
      btnCancel.Name = "btnCancel";
      btnCancel.Size = new System.Drawing.Size(87, 25);
      btnCancel.TabIndex = 7;
      btnCancel.Text = "Cancel";
      btnCancel.UseVisualStyleBackColor = true;
      btnCancel.Click += new System.EventHandler(btnCancel_Click);
      ruleGridList.AllowUserToDeleteRows = false;
      ruleGridList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      ruleGridList.Dock = System.Windows.Forms.DockStyle.Fill;
      ruleGridList.Name = "ruleGridList";
      ruleGridList.TabIndex = 7;
      AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      ClientSize = new System.Drawing.Size(720, 266);
      Controls.Add(ruleGridList);
      Controls.Add(sepCommands);
      Controls.Add(pnlCommands);
      Name = "RuleDialog";
      Text = "Rules";
      pnlCommands.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)ruleGridList).EndInit();
      ResumeLayout(false);
    }
  }
}
