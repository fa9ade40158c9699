using System.Windows.Forms;

namespace Broadcast.AddIn.Controls.Function.Assistants
{
    partial class BCUserControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.multiFieldListSelector = new MultiFieldListSelector();
            this.autoComplete = new AutoComplete();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(17, 62);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(204, 13);
            this.label2.TabIndex = 14;
            this.label2.Text = @"Select fields to include in .lsf/QUOTE:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "";
            // 
            // multiFieldListSelector
            // 
            this.multiFieldListSelector.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.multiFieldListSelector.Items = null;
            this.multiFieldListSelector.Location = new System.Drawing.Point(16, 74);
            this.multiFieldListSelector.Margin = new System.Windows.Forms.Padding(0);
            this.multiFieldListSelector.MinimumSize = new System.Drawing.Size(400, 200);
            this.multiFieldListSelector.Name = "multiFieldListSelector";
            this.multiFieldListSelector.Size = new System.Drawing.Size(694, 282);
            this.multiFieldListSelector.TabIndex = 15;
            // 
            // autoComplete
            // 
            this.autoComplete.DropDownSizeMode = AutoComplete.DropDownSizeModes.AutoSize;
            this.autoComplete.DropDownWidth = 150;
            this.autoComplete.Location = new System.Drawing.Point(16, 26);
            this.autoComplete.Name = "autoComplete";
            this.autoComplete.Size = new System.Drawing.Size(167, 22);
            this.autoComplete.TabIndex = 1;
            this.autoComplete.Value = "";
            // 
            // BCUserControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.autoComplete);
            this.Controls.Add(this.multiFieldListSelector);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "BCUserControl";
            this.Size = new System.Drawing.Size(716, 368);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private MultiFieldListSelector multiFieldListSelector;
        private AutoComplete autoComplete;
    }
}
