/*
 * Wraps a function assistant, which calls back through IFunctionParent to set or clear the
 * formulas. Each change refreshes the read-only preview and enables Insert and Copy only when
 * there is at least one formula. Insert writes formula i into the cell i columns to the right of
 * the active cell and stops at the first failure; Copy puts the preview text on the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Broadcast.AddIn.Common;
using Broadcast.AddIn.Controls.Function.Assistants;

namespace Broadcast.AddIn.Controls.Function
{
    /// <summary>
    /// Hosts one function assistant, shows the formula it builds and, on Insert, writes that
    /// formula into the active cell; several formulas go into the cells to its right, one each.
    /// </summary>
    public class FunctionWizardForm : BaseDialog, IFunctionParent
    {
        private readonly AssistantBase assistant;
        /// <summary>
        /// SetFormula replaces this list as a whole, and okButton_Click reads it, so its order
        /// decides which cell gets which formula.
        /// </summary>
        private List<FormulaBuilder> formulas = new List<FormulaBuilder>();

        public FunctionWizardForm(AssistantBase assistant)
        {
            this.assistant = assistant;
            InitializeComponent();
            Text = assistant.GetTitle();
            // The assistant attaches its change handlers once it has a parent, so this comes
            // after it is placed on the form.
            assistant.SetParent(this);
            ClearFormula();
        }

        public override string GetTopicId()
        {
            return assistant.GetHelpTopicId();
        }

        #region IFunctionParent Members

        public void SetFormula(FormulaBuilder formula)
        {
            SetFormula(new[] { formula });
        }

        public void SetFormula(IEnumerable<FormulaBuilder> formulas)
        {
            // ToList copies the sequence, so it is enumerated only once and the assistant may go
            // on using its own collection.
            this.formulas = formulas.ToList();
            outputTextBox.Text = string.Join(Environment.NewLine, this.formulas.Select(f => f.ToString()));
            okButton.Enabled = copyLink.Enabled = this.formulas.Count > 0;
        }

        public void ClearFormula()
        {
            formulas.Clear();
            outputTextBox.Text = string.Empty;
            okButton.Enabled = copyLink.Enabled = false;
        }

        #endregion

        private void okButton_Click(object sender, EventArgs e)
        {
            Exception exception = null;
            try
            {
                var activeCell = XLApp.GetActivedCell();
                // Cells[1, i + 1] is relative to the active cell: i = 0 is the cell itself and i =
                // 2 is the cell two columns to its right.
                for (int i = 0; activeCell != null && i < formulas.Count && exception == null; i++)
                {
                    var cell = activeCell.Cells[1, i + 1] as Microsoft.Office.Interop.Excel.Range;
                    cell.SetFormula(formulas[i].ToString(), out exception);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, false);
                exception = ex;
            }
            // On failure the form stays open, so the formula can still be copied by hand.
            if (exception != null)
            {
                MsgBox.ShowAsync(this, exception.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Close();
        }

        private void copyLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Clipboard.SetText(outputTextBox.Text);
            }
            catch (Exception exception)
            {
                Log.Error(exception, false);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The form's height is the assistant's height plus the formula and command panels, so the
        /// assistant must already be assigned when this runs, as the constructor ensures.
        /// </summary>
        private void InitializeComponent()
        {
            formulaPanel = new System.Windows.Forms.Panel();
            outputTextBox = new System.Windows.Forms.TextBox();
            copyLink = new System.Windows.Forms.LinkLabel();
            pnlCommands = new System.Windows.Forms.FlowLayoutPanel();
            btnCancel = new System.Windows.Forms.Button();
            okButton = new System.Windows.Forms.Button();
            formulaPanel.SuspendLayout();
            pnlCommands.SuspendLayout();
            SuspendLayout();
            assistant.Dock = System.Windows.Forms.DockStyle.Fill;
            assistant.TabIndex = 0;
            formulaPanel.Controls.Add(outputTextBox);
            formulaPanel.Controls.Add(copyLink);
            formulaPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            formulaPanel.Name = "formulaPanel";
            formulaPanel.Padding = new System.Windows.Forms.Padding(10, 5, 10, 5);
            formulaPanel.Size = new System.Drawing.Size(assistant.Width, 60);
            formulaPanel.TabIndex = 1;
            outputTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            outputTextBox.Multiline = true;
            outputTextBox.Name = "outputTextBox";
            outputTextBox.ReadOnly = true;
            outputTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            outputTextBox.TabIndex = 0;
            copyLink.Dock = System.Windows.Forms.DockStyle.Right;
            copyLink.Name = "copyLink";
            copyLink.Size = new System.Drawing.Size(50, 50);
            copyLink.TabIndex = 1;
            copyLink.TabStop = true;
            copyLink.Text = "Copy";
            copyLink.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            copyLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(copyLink_LinkClicked);
            pnlCommands.Controls.Add(btnCancel);
            pnlCommands.Controls.Add(okButton);
            pnlCommands.Dock = System.Windows.Forms.DockStyle.Bottom;
            pnlCommands.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            pnlCommands.Name = "pnlCommands";
            pnlCommands.Size = new System.Drawing.Size(assistant.Width, 35);
            pnlCommands.TabIndex = 2;
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Margin = new System.Windows.Forms.Padding(5);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(87, 25);
            btnCancel.TabIndex = 1;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new System.EventHandler(btnCancel_Click);
            okButton.Margin = new System.Windows.Forms.Padding(5);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(87, 25);
            okButton.TabIndex = 0;
            okButton.Text = "Insert";
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new System.EventHandler(okButton_Click);
            AcceptButton = okButton;
            CancelButton = btnCancel;
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(assistant.Width, assistant.Height + formulaPanel.Height + pnlCommands.Height);
            Controls.Add(assistant);
            Controls.Add(formulaPanel);
            Controls.Add(pnlCommands);
            Name = "FunctionWizardForm";
            formulaPanel.ResumeLayout(false);
            formulaPanel.PerformLayout();
            pnlCommands.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
