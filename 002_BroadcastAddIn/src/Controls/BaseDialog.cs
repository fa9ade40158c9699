/*
 * A fixed-size, non-resizable Windows Forms dialog that routes both the title-bar help button and
 * the help-request event to XLApp.ShowHelp. The topic comes from GetTopicId, which derived dialogs
 * can override.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Broadcast.AddIn.Configuration;

#endregion

namespace Broadcast.AddIn.Controls
{
    public class BaseDialog : Form
    {
        internal Button okButton;
        internal Panel footerPanel;
        internal Panel formulaPanel;
        internal LinkLabel copyLink;
        internal TextBox outputTextBox;
        
        internal IContainer components;
        internal Label sepCommands;
        internal Panel pnlMain;
        internal FlowLayoutPanel flpCommands;
        internal Button btnSave;
        internal Button btnCopy;
        internal GaugeControl GaugeControl;
        internal StatusGrid dgvMain;
        internal BindingList<Hour> HourList;
        internal FlowLayoutPanel pnlCommands;
        internal Button btnCancel;
        internal Button btnOk;
        internal BindingList<Snapshot> SnapshotList;
        internal CheckBox chkForceUpdate;
        
        public BaseDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Derived dialogs override this to choose their help topic. The base returns null, and
        /// that null is passed unchanged to XLApp.ShowHelp.
        /// </summary>
        public virtual string GetTopicId()
        {
            return null;
        }

        /// <summary>
        /// Only form-level properties and the two help handlers are set here, so the internal
        /// control fields stay unassigned.
        /// </summary>
        private void InitializeComponent()
        {
            this.ClientSize = new System.Drawing.Size(596, 537);
            base.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F,
                System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,
                ((byte)(0)));
            base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "BaseDialog";
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.HelpButton = true;
            base.HelpRequested += new System.Windows.Forms.HelpEventHandler(
                this.BaseDialogHelpRequested);
            base.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(
                this.BaseDialogHelpButtonClicked);

            base.ResumeLayout(false);
        }

        private void BaseDialogHelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
        {
            XLApp.ShowHelp(HelpNavigator.TopicId, GetTopicId());
        }

        private void BaseDialogHelpButtonClicked(Object sender,
            System.ComponentModel.CancelEventArgs e)
        {
            XLApp.ShowHelp(HelpNavigator.TopicId, GetTopicId());
            // Cancelling stops WinForms from entering its context-help cursor mode, since help has
            // already been shown.
            e.Cancel = true;
        }
    }
}
