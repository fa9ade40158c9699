/*
 * Provides a fixed-size, non-resizable dialog frame for wizards and routes its four button clicks
 * to virtual hooks. Next calls NextButtonClickValidating first and calls NextButtonClick only when
 * the validation did not cancel. Previous calls PreviousButtonClick directly. Finish and Cancel
 * set DialogResult and close, so a caller using ShowDialog receives OK or Cancel.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// Frame of a wizard: a header with title, text and logo, a body panel that the derived
    /// wizard fills with the page of its current step, and the Previous, Next, Finish and Cancel
    /// buttons. The derived wizard decides which buttons are visible on each step.
    /// </summary>
    public class WizardBase : Form
    {
        protected Panel WizardHeader;
        protected PictureBox HeaderLogo;
        protected Label HeaderTitle;
        protected Label HeaderText;
        protected Panel BodyPanel;
        protected Panel CommandButtons;
        protected Button PreviousButton;
        protected Button NextButton;
        protected Button FinishButton;
        protected Button CanCancelButton;
        private Label sepHeader;
        private Label sepCommands;

        public WizardBase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called before NextButtonClick; setting Cancel keeps the wizard on its step.
        /// </summary>
        public virtual void NextButtonClickValidating(CancelEventArgs e)
        {
        }

        public virtual void NextButtonClick()
        {
        }

        public virtual void PreviousButtonClick()
        {
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            // A new CancelEventArgs starts with Cancel false, so a wizard that does not override
            // validation always advances.
            CancelEventArgs args = new CancelEventArgs();
            NextButtonClickValidating(args);
            if (!args.Cancel)
            {
                NextButtonClick();
            }
        }

        private void PreviousButton_Click(object sender, EventArgs e)
        {
            PreviousButtonClick();
        }

        private void FinishButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void CanCancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Finish and Next are both placed at (297, 8), so each step should make only one of them
        /// visible.
        /// </summary>
        private void InitializeComponent()
        {
            WizardHeader = new System.Windows.Forms.Panel();
            HeaderLogo = new System.Windows.Forms.PictureBox();
            HeaderTitle = new System.Windows.Forms.Label();
            HeaderText = new System.Windows.Forms.Label();
            sepHeader = new System.Windows.Forms.Label();
            BodyPanel = new System.Windows.Forms.Panel();
            sepCommands = new System.Windows.Forms.Label();
            CommandButtons = new System.Windows.Forms.Panel();
            CanCancelButton = new System.Windows.Forms.Button();
            FinishButton = new System.Windows.Forms.Button();
            NextButton = new System.Windows.Forms.Button();
            PreviousButton = new System.Windows.Forms.Button();
            WizardHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)HeaderLogo).BeginInit();
            CommandButtons.SuspendLayout();
            SuspendLayout();
            WizardHeader.BackColor = System.Drawing.SystemColors.Window;
            WizardHeader.Controls.Add(HeaderText);
            WizardHeader.Controls.Add(HeaderTitle);
            WizardHeader.Controls.Add(HeaderLogo);
            WizardHeader.Dock = System.Windows.Forms.DockStyle.Top;
            WizardHeader.Name = "WizardHeader";
            WizardHeader.Padding = new System.Windows.Forms.Padding(10, 5, 5, 5);
            WizardHeader.Size = new System.Drawing.Size(489, 64);
            WizardHeader.TabIndex = 0;
            HeaderLogo.Dock = System.Windows.Forms.DockStyle.Right;
            HeaderLogo.Name = "HeaderLogo";
            HeaderLogo.Size = new System.Drawing.Size(54, 54);
            HeaderLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            HeaderLogo.TabStop = false;
            HeaderTitle.Dock = System.Windows.Forms.DockStyle.Top;
            HeaderTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 9f, System.Drawing.FontStyle.Bold);
            HeaderTitle.Name = "HeaderTitle";
            HeaderTitle.Size = new System.Drawing.Size(420, 20);
            HeaderText.Dock = System.Windows.Forms.DockStyle.Fill;
            HeaderText.Name = "HeaderText";
            HeaderText.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            sepHeader.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            sepHeader.Dock = System.Windows.Forms.DockStyle.Top;
            sepHeader.Name = "sepHeader";
            sepHeader.Size = new System.Drawing.Size(489, 2);
            BodyPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            BodyPanel.Name = "BodyPanel";
            BodyPanel.TabIndex = 1;
            sepCommands.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            sepCommands.Dock = System.Windows.Forms.DockStyle.Bottom;
            sepCommands.Name = "sepCommands";
            sepCommands.Size = new System.Drawing.Size(489, 2);
            CommandButtons.Controls.Add(PreviousButton);
            CommandButtons.Controls.Add(NextButton);
            CommandButtons.Controls.Add(FinishButton);
            CommandButtons.Controls.Add(CanCancelButton);
            CommandButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            CommandButtons.Name = "CommandButtons";
            CommandButtons.Size = new System.Drawing.Size(489, 40);
            CommandButtons.TabIndex = 2;
            PreviousButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            PreviousButton.Location = new System.Drawing.Point(205, 8);
            PreviousButton.Name = "PreviousButton";
            PreviousButton.Size = new System.Drawing.Size(87, 25);
            PreviousButton.TabIndex = 0;
            PreviousButton.Text = "< &Back";
            PreviousButton.UseVisualStyleBackColor = true;
            PreviousButton.Click += new System.EventHandler(PreviousButton_Click);
            NextButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            NextButton.Location = new System.Drawing.Point(297, 8);
            NextButton.Name = "NextButton";
            NextButton.Size = new System.Drawing.Size(87, 25);
            NextButton.TabIndex = 1;
            NextButton.Text = "&Next >";
            NextButton.UseVisualStyleBackColor = true;
            NextButton.Click += new System.EventHandler(NextButton_Click);
            FinishButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            FinishButton.Location = new System.Drawing.Point(297, 8);
            FinishButton.Name = "FinishButton";
            FinishButton.Size = new System.Drawing.Size(87, 25);
            FinishButton.TabIndex = 2;
            FinishButton.Text = "&Finish";
            FinishButton.UseVisualStyleBackColor = true;
            FinishButton.Click += new System.EventHandler(FinishButton_Click);
            CanCancelButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            CanCancelButton.Location = new System.Drawing.Point(392, 8);
            CanCancelButton.Name = "CanCancelButton";
            CanCancelButton.Size = new System.Drawing.Size(87, 25);
            CanCancelButton.TabIndex = 3;
            CanCancelButton.Text = "Cancel";
            CanCancelButton.UseVisualStyleBackColor = true;
            CanCancelButton.Click += new System.EventHandler(CanCancelButton_Click);
            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(489, 342);
            Controls.Add(BodyPanel);
            Controls.Add(sepHeader);
            Controls.Add(WizardHeader);
            Controls.Add(sepCommands);
            Controls.Add(CommandButtons);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "WizardBase";
            ShowInTaskbar = false;
            WizardHeader.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)HeaderLogo).EndInit();
            CommandButtons.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
