/*
 * Adds four columns to the grid (group type, name, minutes and delete), with the minutes column
 * bound to a Minutes property and holding whole numbers from 0 to 999.
 */
namespace Broadcast.AddIn.Controls {
    public class SnapshotGrid : DataGridViewBase {
        private System.Windows.Forms.DataGridViewComboBoxColumn GroupTypeColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn NameColumn;
        private DataGridViewButtonDeleteColumn DeleteColumn;

        public SnapshotGrid() {
        }

        /// <summary>
        /// The empty constructor adds no columns, so this must be called before the grid is used;
        /// each call creates and appends another full set of columns.
        /// </summary>
        public void InitializeComponent() {
            GroupTypeColumn = BcLinkGridUtils.CreateGroupTypeColumn();
            NameColumn = BcLinkGridUtils.CreateNameColumn() as System.Windows.Forms.DataGridViewTextBoxColumn;
            MinutesColumn = CreateMinutesColumn();
            DeleteColumn = BcLinkGridUtils.CreateDeleteColumn() as DataGridViewButtonDeleteColumn;

            this.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
                GroupTypeColumn,
                NameColumn,
                MinutesColumn,
                DeleteColumn
            });
        }

        private DataGridViewNumericUpDownColumn CreateMinutesColumn() {
            System.Windows.Forms.DataGridViewColumn numericColumn = new DataGridViewNumericUpDownColumn();
            numericColumn.HeaderText = BCBiz.Localization.Ⴉ(0x20018B0, 2, 19);            
            numericColumn.Width = 60;
            // Null Minutes values from the bound source are shown as 0, and a cleared cell is
            // written back as 0.
            numericColumn.DataPropertyName = "Minutes";
            numericColumn.ToolTipText = BCBiz.Localization.ᚠ("DataGrid_Column_Min_Tip");
            (numericColumn as DataGridViewNumericUpDownColumn).Minimum = new decimal(0);
            (numericColumn as DataGridViewNumericUpDownColumn).Maximum = new decimal(999);
            (numericColumn as DataGridViewNumericUpDownColumn).Increment = new decimal(1);
            (numericColumn as DataGridViewNumericUpDownColumn).DefaultCellStyle.NullValue = 0;
            (numericColumn as DataGridViewNumericUpDownColumn).DefaultCellStyle.DataSourceNullValue = 0;
            (numericColumn as DataGridViewNumericUpDownColumn).DecimalPlaces = 0;
            numericColumn.DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            // The column is built as a DataGridViewNumericUpDownColumn, so this cast always
            // succeeds.
            return numericColumn as DataGridViewNumericUpDownColumn;
        }
    }
}
