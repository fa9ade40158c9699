/*
 * Wizard page where the user picks what to convert (cells, macros, or both), with a note on the
 * backup written after conversion. ConversionType reads the two check boxes each time it is read,
 * so callers always get the current choice.
 */
using System.Drawing;
using System.Windows.Forms;
using Broadcast.AddIn.Common;

namespace Broadcast.AddIn.Controls
{
    public class WizardConverterStartControl : UserControl
    {
        public ConversionType ConversionType
        {
            get
            {
                // Starts from None so an unchecked box adds nothing: with both boxes checked (the
                // designer default) the result is Cells | Macros, and with neither it stays None.
                var result = ConversionType.None;

                if (chkCells.Checked)
                    result |= ConversionType.Cells;
                if (chkMacro.Checked)
                    result |= ConversionType.Macros;

                return result;
            }
        }
        public WizardConverterStartControl()
        {
            // Creates the check boxes that ConversionType reads, so it must run first.
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Designer generated code

        private void InitializeComponent()
        {
            this.grpBackup = new System.Windows.Forms.GroupBox();
            this.lblBackupFile = new System.Windows.Forms.Label();
            this.lblBackupDescription = new System.Windows.Forms.Label();
            this.grpConvert = new System.Windows.Forms.GroupBox();
            this.chkMacro = new System.Windows.Forms.CheckBox();
            this.chkCells = new System.Windows.Forms.CheckBox();
            this.grpBackup.SuspendLayout();
            this.grpConvert.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpBackup
            // 
            this.grpBackup.Controls.Add(this.lblBackupFile);
            this.grpBackup.Controls.Add(this.lblBackupDescription);
            this.grpBackup.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.grpBackup.Location = new System.Drawing.Point(10, 142);
            this.grpBackup.Margin = new System.Windows.Forms.Padding(0);
            this.grpBackup.Name = "grpBackup";
            this.grpBackup.Padding = new System.Windows.Forms.Padding(2);
            this.grpBackup.Size = new System.Drawing.Size(493, 72);
            this.grpBackup.TabIndex = 14;
            this.grpBackup.TabStop = false;
            this.grpBackup.Text = "After the conversion";
            // 
            // lblBackupFile
            // 
            this.lblBackupFile.AutoSize = true;
            this.lblBackupFile.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lblBackupFile.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold);
            this.lblBackupFile.Location = new System.Drawing.Point(2, 28);
            this.lblBackupFile.Name = "lblBackupFile";
            this.lblBackupFile.Padding = new System.Windows.Forms.Padding(10, 0, 12, 0);
            this.lblBackupFile.Size = new System.Drawing.Size(131, 15);
            this.lblBackupFile.TabIndex = 11;
            this.lblBackupFile.Text = "<Template>.Backup.xxx";
            this.lblBackupFile.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // lblBackupDescription
            // 
            this.lblBackupDescription.AutoSize = true;
            this.lblBackupDescription.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lblBackupDescription.Font = new System.Drawing.Font("Verdana", 9F);
            this.lblBackupDescription.Location = new System.Drawing.Point(2, 43);
            this.lblBackupDescription.Name = "lblBackupDescription";
            this.lblBackupDescription.Padding = new System.Windows.Forms.Padding(10, 0, 0, 12);
            this.lblBackupDescription.Size = new System.Drawing.Size(304, 27);
            this.lblBackupDescription.TabIndex = 10;
            this.lblBackupDescription.Text = "The workbook will be saved as the same name as the original file and with a \'.bac" +
    "kup\' prepended.";
            this.lblBackupDescription.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // grpConvert
            // 
            this.grpConvert.Controls.Add(this.chkMacro);
            this.grpConvert.Controls.Add(this.chkCells);
            this.grpConvert.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpConvert.Location = new System.Drawing.Point(10, 10);
            this.grpConvert.Margin = new System.Windows.Forms.Padding(0);
            this.grpConvert.Name = "grpConvert";
            this.grpConvert.Padding = new System.Windows.Forms.Padding(10);
            this.grpConvert.Size = new System.Drawing.Size(493, 132);
            this.grpConvert.TabIndex = 15;
            this.grpConvert.TabStop = false;
            this.grpConvert.Text = "Items to convert";
            // 
            // chkMacro
            // 
            this.chkMacro.Checked = true;
            this.chkMacro.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkMacro.Dock = System.Windows.Forms.DockStyle.Top;
            this.chkMacro.Font = new System.Drawing.Font("Verdana", 9F);
            this.chkMacro.Location = new System.Drawing.Point(10, 55);
            this.chkMacro.Name = "chkMacro";
            this.chkMacro.Padding = new System.Windows.Forms.Padding(10, 5, 5, 5);
            this.chkMacro.Size = new System.Drawing.Size(473, 29);
            this.chkMacro.TabIndex = 12;
            this.chkMacro.Text = "Macros";
            this.chkMacro.UseVisualStyleBackColor = true;
            // 
            // chkCells
            // 
            this.chkCells.Checked = true;
            this.chkCells.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkCells.Dock = System.Windows.Forms.DockStyle.Top;
            this.chkCells.Font = new System.Drawing.Font("Verdana", 9F);
            this.chkCells.Location = new System.Drawing.Point(10, 26);
            this.chkCells.Name = "chkCells";
            this.chkCells.Padding = new System.Windows.Forms.Padding(10, 5, 5, 5);
            this.chkCells.Size = new System.Drawing.Size(473, 29);
            this.chkCells.TabIndex = 3;
            this.chkCells.Text = "Cells";
            this.chkCells.UseVisualStyleBackColor = true;
            // 
            // WizardConverterStartControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grpConvert);
            this.Controls.Add(this.grpBackup);
            this.Font = new System.Drawing.Font("Verdana", 9F);
            this.Name = "WizardConverterStartControl";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.Size = new System.Drawing.Size(513, 224);
            this.grpBackup.ResumeLayout(false);
            this.grpBackup.PerformLayout();
            this.grpConvert.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Public, so code outside the control can replace the placeholder text.
        /// </summary>
        public System.Windows.Forms.Label lblBackupFile;
        public System.Windows.Forms.Label lblBackupDescription;
        private System.Windows.Forms.GroupBox grpBackup;
        private System.Windows.Forms.GroupBox grpConvert;
        private System.Windows.Forms.CheckBox chkMacro;
        private System.Windows.Forms.CheckBox chkCells;

        // Hidden type (DEVELOPERS.md): only named in a typeof passed to a hidden string.
        internal class Ⴗ
        {
        }
    }
}
