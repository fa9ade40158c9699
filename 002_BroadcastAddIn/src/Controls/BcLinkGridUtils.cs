using System.Windows.Forms;

namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// Builds the columns that the hour, snapshot and rule grids share. Each call returns a new
    /// column, so every grid gets its own instances.
    /// </summary>
    public static class BcLinkGridUtils
    {
        /// <summary>
        /// Combo column bound to the Type property of the group rows (BcLinkGroupBase).
        /// </summary>
        public static DataGridViewComboBoxColumn CreateGroupTypeColumn()
        {
            var column = new DataGridViewComboBoxColumn
                             {
                                 HeaderText = "Type",
                                 Width = 85,
                                 DataSource = new GroupType[]
                                                  {
                                                      GroupType.None,
                                                      GroupType.Application,
                                                      GroupType.Symbol,
                                                      GroupType.Field,
                                                  },
                                 DataPropertyName = "Type"
                             };
            // A row with no type shows and stores None rather than null.
            column.DefaultCellStyle.NullValue = GroupType.None.ToStringCulture();
            column.DefaultCellStyle.DataSourceNullValue = GroupType.None.ToStringCulture();

            return column;
        }

        /// <summary>
        /// Text column bound to the Name property; it takes the width the fixed columns leave.
        /// </summary>
        public static DataGridViewTextBoxColumn CreateNameColumn()
        {
            var column = new DataGridViewTextBoxColumn
                             {
                                 AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
                                 Width = 100,
                                 HeaderText = "Name",
                                 DataPropertyName = "Name"
                             };
            column.DefaultCellStyle.NullValue = string.Empty;
            column.DefaultCellStyle.DataSourceNullValue = string.Empty;
            column.SortMode = DataGridViewColumnSortMode.NotSortable;

            return column;
        }

        public static DataGridViewButtonDeleteColumn CreateDeleteColumn()
        {
            return new DataGridViewButtonDeleteColumn { HeaderText = string.Empty };
        }

        // Hidden string (DEVELOPERS.md): declared where its callers name it, not decoded.
        internal static string Ⴈ(int a, int b, int c)
        {
            return null;
        }
    }
}
