/*
 * Shows a window filled by a single browser control that navigates to a fixed web page as soon as
 * the form is built, with script error dialogs suppressed.
 */
namespace Broadcast.AddIn.Controls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class Templates : Form
    {
        private IContainer components;
        private WebBrowser webBrowserTemplates;

        public Templates()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // The container is released only on an explicit Dispose call, not from a finalizer.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(Templates));
            this.webBrowserTemplates = new WebBrowser();
            this.SuspendLayout();
            this.webBrowserTemplates.Dock = DockStyle.Fill;
            this.webBrowserTemplates.Location = new Point(0, 0);
            this.webBrowserTemplates.MinimumSize = new Size(20, 20);
            this.webBrowserTemplates.Name = "webBrowserTemplates";
            this.webBrowserTemplates.ScriptErrorsSuppressed = true;
            this.webBrowserTemplates.Size = new Size(0x516, 0x22d);
            this.webBrowserTemplates.TabIndex = 0;
            this.webBrowserTemplates.Url = new Uri("http://intranet.example/Help.aspx?Id=bafd6018-8c83-4811-c692-d7f86d01ea28&Link=Broadcast", UriKind.Absolute);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(0x516, 0x22d);
            base.Controls.Add(this.webBrowserTemplates);
            base.Icon = (Icon) manager.GetObject("$this.Icon");
            base.Name = "Templates";
            this.Text = "Broadcast";
            base.ResumeLayout(false);
        }
    }
}
