/*
 * Builds a fixed-size About box: the constructor puts the product name in the title label and the
 * add-in, Excel, runtime and OS versions, one per line, in the details label.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using ExcelDna.Integration;

namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// Shows the add-in's name and version with those of Excel and the runtime it runs in.
    /// </summary>
    public class AboutDialog : Form
    {
        private Label lblProduct;
        private Label lblDetails;
        private Label sepCommands;
        private FlowLayoutPanel pnlCommands;
        private Button btnOk;

        public AboutDialog()
        {
            InitializeComponent();
            lblProduct.Text = BcLinkEnv.AssemblyProduct;
            lblDetails.Text = string.Join(Environment.NewLine,
                "Version " + Assembly.GetExecutingAssembly().GetName().Version,
                "Excel " + ExcelDnaUtil.ExcelVersion,
                ".NET " + Environment.Version,
                Environment.OSVersion.ToString());
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Docking runs from the last added control to the first, so the button panel takes the
        /// bottom edge, the separator sits just above it, the title takes the top and the details
        /// label fills what is left.
        /// </summary>
        private void InitializeComponent()
        {
            lblProduct = new System.Windows.Forms.Label();
            lblDetails = new System.Windows.Forms.Label();
            sepCommands = new System.Windows.Forms.Label();
            pnlCommands = new System.Windows.Forms.FlowLayoutPanel();
            btnOk = new System.Windows.Forms.Button();
            pnlCommands.SuspendLayout();
            SuspendLayout();
            lblProduct.Dock = System.Windows.Forms.DockStyle.Top;
            lblProduct.Font = new System.Drawing.Font("Microsoft Sans Serif", 12f, System.Drawing.FontStyle.Bold);
            lblProduct.Name = "lblProduct";
            lblProduct.Padding = new System.Windows.Forms.Padding(10, 10, 10, 0);
            lblProduct.Size = new System.Drawing.Size(354, 40);
            lblProduct.TabIndex = 0;
            lblDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            lblDetails.Name = "lblDetails";
            lblDetails.Padding = new System.Windows.Forms.Padding(10);
            lblDetails.TabIndex = 1;
            sepCommands.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            sepCommands.Dock = System.Windows.Forms.DockStyle.Bottom;
            sepCommands.Name = "sepCommands";
            sepCommands.Size = new System.Drawing.Size(354, 2);
            pnlCommands.Controls.Add(btnOk);
            pnlCommands.Dock = System.Windows.Forms.DockStyle.Bottom;
            pnlCommands.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            pnlCommands.Name = "pnlCommands";
            pnlCommands.Size = new System.Drawing.Size(354, 35);
            pnlCommands.TabIndex = 2;
            btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnOk.Margin = new System.Windows.Forms.Padding(5);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(87, 25);
            btnOk.TabIndex = 0;
            btnOk.Text = "OK";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += new System.EventHandler(btnOk_Click);
            AcceptButton = btnOk;
            CancelButton = btnOk;
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(354, 180);
            Controls.Add(lblDetails);
            Controls.Add(lblProduct);
            Controls.Add(sepCommands);
            Controls.Add(pnlCommands);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "AboutDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "About";
            pnlCommands.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
