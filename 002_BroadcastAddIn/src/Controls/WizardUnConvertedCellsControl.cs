namespace Broadcast.AddIn.Controls
{
    using System.ComponentModel;
    using System.Windows.Forms;
    using Broadcast.AddIn.Converter;

    /// <summary>
    /// 	<para>Wizard page that lists the cells the conversion left as they were; the rows can
    /// 	be copied from the grid's context menu.</para>
    /// </summary>
    public class WizardUnConvertedCellsControl : UserControl
    {
        private UnConvertedGrid UnConvertedCells;

        public WizardUnConvertedCellsControl()
        {
            InitializeComponent();
            // The grid's columns and menu are built once, after the form's setup.
            this.UnConvertedCells.InitializeComponent();
        }

        /// <summary>
        /// 	<para>Shows the list; each call replaces the one shown before.</para>
        /// </summary>
        public void LoadList(BindingList<UnConvertedCell> list)
        {
            this.UnConvertedCells.DataSource = list;
        }

        // Hidden string (DEVELOPERS.md): declared where its callers name it, not decoded.
        internal static string Ⴈ(char a, int b, string c, int d)
        {
            return null;
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.UnConvertedCells = new Broadcast.AddIn.Controls.UnConvertedGrid();
            ((System.ComponentModel.ISupportInitialize)(this.UnConvertedCells)).BeginInit();
            this.SuspendLayout();
            // 
            // UnConvertedCells
            // 
            this.UnConvertedCells.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UnConvertedCells.Name = "UnConvertedCells";
            this.UnConvertedCells.TabIndex = 0;
            // 
            // WizardUnConvertedCellsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.UnConvertedCells);
            this.Name = "WizardUnConvertedCellsControl";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.Size = new System.Drawing.Size(440, 305);
            ((System.ComponentModel.ISupportInitialize)(this.UnConvertedCells)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
