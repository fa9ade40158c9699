namespace Broadcast.AddIn.Controls
{
    using System.Windows.Forms;

    /// <summary>
    /// 	<para>Wizard page shown when the conversion cannot run or ends in error.</para>
    /// </summary>
    public class WizardConverterErrorControl : UserControl
    {
        /// <summary>
        /// 	<para>Message that tells why the wizard stopped; the wizard sets it.</para>
        /// </summary>
        public Label ErrorMessage;

        /// <summary>
        /// 	<para>Graphical error sign.</para>
        /// </summary>
        public PictureBox ErrorIcon;

        public WizardConverterErrorControl()
        {
            InitializeComponent();
            // Set in code, as on the finish page, so the designer code needs no image resource.
            this.ErrorIcon.Image = System.Drawing.SystemIcons.Error.ToBitmap();
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.ErrorMessage = new System.Windows.Forms.Label();
            this.ErrorIcon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // ErrorMessage
            // 
            this.ErrorMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ErrorMessage.Font = new System.Drawing.Font("Segoe UI", 9f);
            this.ErrorMessage.Name = "ErrorMessage";
            this.ErrorMessage.Padding = new System.Windows.Forms.Padding(10, 10, 0, 0);
            this.ErrorMessage.TabIndex = 0;
            // 
            // ErrorIcon
            // 
            this.ErrorIcon.Dock = System.Windows.Forms.DockStyle.Left;
            this.ErrorIcon.Name = "ErrorIcon";
            this.ErrorIcon.Padding = new System.Windows.Forms.Padding(0, 10, 0, 0);
            this.ErrorIcon.Size = new System.Drawing.Size(42, 51);
            this.ErrorIcon.TabStop = false;
            // 
            // WizardConverterErrorControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ErrorMessage);
            this.Controls.Add(this.ErrorIcon);
            this.Name = "WizardConverterErrorControl";
            this.Padding = new System.Windows.Forms.Padding(20, 20, 20, 10);
            this.Size = new System.Drawing.Size(440, 305);
            ((System.ComponentModel.ISupportInitialize)(this.ErrorIcon)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
