namespace Broadcast.AddIn.Controls
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// 	<para>Represents a control that displays a summary for a BDH DDE Wizard conversion.</para>
    /// </summary>
    /// <remarks>
    /// 	<para>The control is added to the wizard task pane when the wizard enters the last state.</para>
    /// </remarks>
    public class WizardConverterFinishControl : System.Windows.Forms.UserControl
    {

        /// <summary>
        /// 	<para>Required designer variable.</para>
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 	<para>Message displayed to the user when the conversion is finished.</para>
        /// </summary>
        public System.Windows.Forms.Label FinishLabel;

        /// <summary>
        /// 	<para>Opens the backup file.</para>
        /// </summary>
        public System.Windows.Forms.Button OpenButton;

        /// <summary>
        /// 	<para>Fullname of the backup file.</para>
        /// </summary>
        public System.Windows.Forms.TextBox BackupFile;

        /// <summary>
        /// 	<para>Message displayed to the user informing that request were in error.</para>
        /// </summary>
        public System.Windows.Forms.Label lblFinish;

        /// <summary>
        /// 	<para>Panel containing information about the backup file.</para>
        /// </summary>
        public System.Windows.Forms.Panel PathPanel;

        /// <summary>
        /// 	<para>Message displayed to the user informing that VBA has been modified.</para>
        /// </summary>
        public System.Windows.Forms.Label VbaMessage;

        /// <summary>
        /// 	<para>Graphical warning.</para>
        /// </summary>
        public System.Windows.Forms.PictureBox VbaAlertIcon;

        /// <summary>
        /// 	<para>Panel containing the <c>WizardConverterFinishControl.VbaMessage</c> and the <c>WizardConverterFinishControl.VbaAlertIcon</c>.</para>
        /// </summary>
        public System.Windows.Forms.Panel VbaPanel;

        /// <summary>
        /// 	<para>Initializes a new instance of the <c>WizardConverterFinishControl</c> class.</para>
        /// </summary>
        /// <remarks>
        /// 	<para>Creates a new instance of the control.</para>
        /// </remarks>
        public WizardConverterFinishControl()
        {
            InitializeComponent();
            // The warning glyph is set in code after InitializeComponent, which leaves the picture
            // box with no image, so the designer code can be regenerated without losing it.
            this.VbaAlertIcon.Image = System.Drawing.SystemIcons.Warning.ToBitmap();
        }

        /// <summary>
        /// 	<para>Opens the backup file.</para>
        /// </summary>
        /// <seealso cref="M:System.Windows.Forms.Control.OnClick(EventArgs)" />
        private void OpenButton_Click(object sender, EventArgs e)
        {
            // A missing file, or an empty or cleared path, makes the click do nothing, so the
            // button never starts a process for a path that is not on disk.
            if (File.Exists(BackupFile.Text))
            {
                ProcessStartInfo startInfo = default(ProcessStartInfo);
                startInfo = new ProcessStartInfo();
                // The path is made absolute because explorer.exe resolves a relative argument
                // against its own working folder, not against this process's current folder. It is
                // quoted so that spaces or commas in it do not split it into several arguments.
                startInfo.Arguments = "\"" + Path.GetFullPath(BackupFile.Text) + "\"";
                // The file is handed to explorer.exe rather than started directly, so the shell
                // opens it with whatever program is registered for its extension.
                startInfo.FileName = "explorer.exe";
                Process.Start(startInfo)?.Dispose();
            }
        }

        /// <summary>
        /// 	<para>Clean up any resources being used.</para>
        /// </summary>
        /// <remarks>
        /// 	<para>
        /// 		<c>WizardConverterFinishControl.Dispose()</c> is called when the user control is closed down.</para>
        /// </remarks>
        protected override void Dispose(bool disposing)
        {
            // Child components are released only on an explicit dispose; a finalizer call skips
            // them because they may already be collected.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // The base call must run on both paths so the control's own window handle is released.
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// 	<para>Required method for Designer support - do not modify the contents of this method with the code editor.</para>
        /// </summary>
        private void InitializeComponent()
        {
            this.FinishLabel = new System.Windows.Forms.Label();
            this.PathPanel = new System.Windows.Forms.Panel();
            this.OpenButton = new System.Windows.Forms.Button();
            this.BackupFile = new System.Windows.Forms.TextBox();
            this.lblFinish = new System.Windows.Forms.Label();
            this.VbaPanel = new System.Windows.Forms.Panel();
            this.VbaMessage = new System.Windows.Forms.Label();
            this.VbaAlertIcon = new System.Windows.Forms.PictureBox();
            this.PathPanel.SuspendLayout();
            this.VbaPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.VbaAlertIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // FinishLabel
            // 
            this.FinishLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.FinishLabel.Font = new System.Drawing.Font("Segoe UI", 9f);
            this.FinishLabel.Location = new System.Drawing.Point(20, 71);
            this.FinishLabel.Name = "FinishLabel";
            this.FinishLabel.Size = new System.Drawing.Size(400, 22);
            this.FinishLabel.TabIndex = 0;
            this.FinishLabel.Text = "The conversion is finished.";
            this.FinishLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PathPanel
            // 
            this.PathPanel.Controls.Add(this.OpenButton);
            this.PathPanel.Controls.Add(this.BackupFile);
            this.PathPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.PathPanel.Location = new System.Drawing.Point(20, 93);
            this.PathPanel.Margin = new System.Windows.Forms.Padding(0);
            this.PathPanel.Name = "PathPanel";
            this.PathPanel.Padding = new System.Windows.Forms.Padding(0, 5, 0, 5);
            this.PathPanel.Size = new System.Drawing.Size(400, 83);
            this.PathPanel.TabIndex = 5;
            // 
            // OpenButton
            // 
            this.OpenButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.OpenButton.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.OpenButton.Location = new System.Drawing.Point(370, 5);
            this.OpenButton.Name = "OpenButton";
            this.OpenButton.Size = new System.Drawing.Size(30, 25);
            this.OpenButton.TabIndex = 7;
            this.OpenButton.Text = "...";
            this.OpenButton.UseVisualStyleBackColor = true;
            this.OpenButton.Click += new System.EventHandler(OpenButton_Click);
            // 
            // BackupFile
            // 
            this.BackupFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.BackupFile.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.BackupFile.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BackupFile.Location = new System.Drawing.Point(3, 5);
            this.BackupFile.Multiline = true;
            this.BackupFile.Name = "BackupFile";
            this.BackupFile.ReadOnly = true;
            this.BackupFile.Size = new System.Drawing.Size(365, 70);
            this.BackupFile.TabIndex = 6;
            // 
            // lblFinish
            // 
            this.lblFinish.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblFinish.Font = new System.Drawing.Font("Segoe UI", 9f);
            this.lblFinish.Location = new System.Drawing.Point(20, 176);
            this.lblFinish.Name = "lblFinish";
            this.lblFinish.Size = new System.Drawing.Size(400, 22);
            this.lblFinish.TabIndex = 7;
            this.lblFinish.Text = "Some requests were in error.";
            this.lblFinish.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // VbaPanel
            // 
            this.VbaPanel.BackColor = System.Drawing.SystemColors.Info;
            this.VbaPanel.Controls.Add(this.VbaMessage);
            this.VbaPanel.Controls.Add(this.VbaAlertIcon);
            this.VbaPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.VbaPanel.Location = new System.Drawing.Point(20, 20);
            this.VbaPanel.Name = "VbaPanel";
            this.VbaPanel.Size = new System.Drawing.Size(400, 51);
            this.VbaPanel.TabIndex = 9;
            // 
            // VbaMessage
            // 
            this.VbaMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.VbaMessage.Font = new System.Drawing.Font("Segoe UI", 8.5f, System.Drawing.FontStyle.Bold);
            this.VbaMessage.Location = new System.Drawing.Point(61, 0);
            this.VbaMessage.Margin = new System.Windows.Forms.Padding(0);
            this.VbaMessage.Name = "VbaMessage";
            this.VbaMessage.Size = new System.Drawing.Size(339, 51);
            this.VbaMessage.TabIndex = 4;
            this.VbaMessage.Text = "The VBA code of the workbook has been modified.";
            this.VbaMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // VbaAlertIcon
            // 
            this.VbaAlertIcon.Dock = System.Windows.Forms.DockStyle.Left;
            this.VbaAlertIcon.ErrorImage = null;
            this.VbaAlertIcon.Location = new System.Drawing.Point(0, 0);
            this.VbaAlertIcon.Margin = new System.Windows.Forms.Padding(0);
            this.VbaAlertIcon.Name = "VbaAlertIcon";
            this.VbaAlertIcon.Padding = new System.Windows.Forms.Padding(20, 10, 0, 0);
            this.VbaAlertIcon.Size = new System.Drawing.Size(61, 51);
            this.VbaAlertIcon.TabIndex = 3;
            this.VbaAlertIcon.TabStop = false;
            // 
            // WizardConverterFinishControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblFinish);
            this.Controls.Add(this.PathPanel);
            this.Controls.Add(this.FinishLabel);
            this.Controls.Add(this.VbaPanel);
            this.Name = "WizardConverterFinishControl";
            this.Padding = new System.Windows.Forms.Padding(20, 20, 20, 10);
            this.Size = new System.Drawing.Size(440, 305);
            this.PathPanel.ResumeLayout(false);
            this.PathPanel.PerformLayout();
            this.VbaPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.VbaAlertIcon)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
