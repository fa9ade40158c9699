namespace Broadcast.AddIn.Controls
{
    using System.Windows.Forms;

    /// <summary>
    /// 	<para>Wizard page that shows how far the conversion has got.</para>
    /// </summary>
    public class WizardConverterProgressControl : UserControl
    {
        private ProgressBarDisplay ProgressBar;
        private Label ProgressMessage;

        public WizardConverterProgressControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 	<para>Shows the percentage (clamped to 0..100) and the message of the current
        /// 	item. The conversion runs on the wizard's thread, so the page repaints at once.</para>
        /// </summary>
        public void ReportProgress(int percentage, string message)
        {
            this.ProgressBar.Value = System.Math.Max(this.ProgressBar.Minimum, System.Math.Min(this.ProgressBar.Maximum, percentage));
            this.ProgressMessage.Text = message;
            this.Refresh();
        }

        // Hidden call (DEVELOPERS.md): a test of one string against another that is not known;
        // declared doing nothing.
        internal static bool Ⴀ<T, TValue>(T value, TValue other, char a, char b)
        {
            return false;
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.ProgressMessage = new System.Windows.Forms.Label();
            this.ProgressBar = new Broadcast.AddIn.Controls.ProgressBarDisplay();
            this.SuspendLayout();
            // 
            // ProgressBar
            // 
            this.ProgressBar.DisplayStyle = Broadcast.AddIn.Controls.ProgressBarDisplayText.Percentage;
            this.ProgressBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Size = new System.Drawing.Size(400, 25);
            this.ProgressBar.TabIndex = 0;
            // 
            // ProgressMessage
            // 
            this.ProgressMessage.Dock = System.Windows.Forms.DockStyle.Top;
            this.ProgressMessage.Font = new System.Drawing.Font("Segoe UI", 9f);
            this.ProgressMessage.Name = "ProgressMessage";
            this.ProgressMessage.Size = new System.Drawing.Size(400, 44);
            this.ProgressMessage.TabIndex = 1;
            this.ProgressMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // WizardConverterProgressControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ProgressMessage);
            this.Controls.Add(this.ProgressBar);
            this.Name = "WizardConverterProgressControl";
            this.Padding = new System.Windows.Forms.Padding(20, 40, 20, 10);
            this.Size = new System.Drawing.Size(440, 305);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
