using System;
using System.Windows.Forms;

using Broadcast.AddIn.Business;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Converter;
using Broadcast.AddIn.Entities;

namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// Represents a custom DataGridView to manage the un-converted cells.
    /// </summary>
    public class UnConvertedGrid : DataGridVirtual
    {
        #region Field Management

        /// <summary>
        /// Column showing the address of the un-converted cell.
        /// </summary>
        public DataGridViewTextBoxColumn AddressColumn;

        /// <summary>
        /// Column showing the formula of the un-converted cell.
        /// </summary>
        public DataGridViewTextBoxColumn FormulaColumn;

        #endregion

        #region Constructor Management

        /// <summary>
        /// Constructor.
        /// </summary>
        public UnConvertedGrid() 
        {
        }

        /// <summary>
        /// Initializes the component in the designer.
        /// </summary>
        public void InitializeComponent()
        {
            this.ReadOnly = true;
            this.AllowUserToAddRows = false;
            this.AllowUserToDeleteRows = false;
            this.EditMode = DataGridViewEditMode.EditProgrammatically;
            this.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            this.AddressColumn = CreateAddressColumn();
            this.FormulaColumn = CreateFormulaColumn();

            this.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.AddressColumn, this.FormulaColumn });

            CreateContextMenu();
        }

        /// <summary>
        /// Create Address Column
        /// </summary>
        /// <returns>DataGridViewTextBoxColumn</returns>
        private DataGridViewTextBoxColumn CreateAddressColumn() 
        {
            DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();

            column.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            // The width is fixed at 50 pixels because AutoSizeMode is None, which keeps the grid's
            // Fill mode from resizing this column.
            column.Width = 50;

            column.HeaderText = TextGroup.ColumnHeaderText(GridColumn.SHARED_ADDRESS);

            // Binds by property name, so the column stays empty if that name does not match a
            // property on the bound row objects.
            column.DataPropertyName = Broadcast.AddIn.Converter.UnConvertedCell.AddressProperty;
            column.DefaultCellStyle.NullValue = string.Empty;
            column.DefaultCellStyle.DataSourceNullValue = string.Empty;

            column.Resizable = DataGridViewTriState.True;
            column.ReadOnly = true;

            return column;
        }

        /// <summary>
        /// Create Formula Column
        /// </summary>
        /// <returns>DataGridViewTextBoxColumn</returns>
        private DataGridViewTextBoxColumn CreateFormulaColumn() 
        {
            DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();

            // This column takes all space left over after the fixed-width address column.
            column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            column.HeaderText = TextGroup.ColumnHeaderText(GridColumn.CONVERTER_FORMULA);

            column.DataPropertyName = Broadcast.AddIn.Converter.UnConvertedCell.FormulaProperty;
            // An empty string is shown for a null formula and stored back when the cell is
            // cleared, so the column never renders or writes null.
            column.DefaultCellStyle.NullValue = string.Empty;
            column.DefaultCellStyle.DataSourceNullValue = string.Empty;

            column.Resizable = DataGridViewTriState.True;
            column.ReadOnly = true;

            return column;
        }       

        /// <summary>
        /// Creates content menu for un-converted grid
        /// </summary>
        private void CreateContextMenu() 
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            ToolStripMenuItem selectedItems = new ToolStripMenuItem();
            selectedItems.Text = TextGroup.MenuItemText(MenuItem.COPY_TO_EXCEL);
            // This only sets the text shown beside the item; it does not register the key
            // combination.
            selectedItems.ShortcutKeyDisplayString = ShortCuts.CopyText;
            selectedItems.Click += new EventHandler(copySelectedRowsMenuClick);
            ToolStripMenuItem allItems = new ToolStripMenuItem();
            allItems.Text = TextGroup.MenuItemText(MenuItem.COPY_TO_EXCEL_ALL);
            allItems.Click += new EventHandler(copyAllMenuClick);

            menu.Items.AddRange(new ToolStripMenuItem[] { selectedItems, allItems });

            // The menu is assigned last, after both items are added, so it is complete when
            // attached.
            this.ContextMenuStrip = menu;
        }

        #endregion

        #region Event Management

        /// <summary>
        /// Called when the copy all menu item in the context menu was clicked.
        /// </summary>
        private void copyAllMenuClick(object sender, EventArgs e) 
        {
            // True copies every row; the row selection is ignored.
            SetClipboardContent(true);
        }

        /// <summary>
        /// Called when the copy menu item in the context menu was clicked.
        /// </summary>
        private void copySelectedRowsMenuClick(object sender, EventArgs e)
        {
            // False copies only the selected rows, which is the action the shortcut text next to
            // this item refers to.
            SetClipboardContent(false);
        }

        #endregion
    }
}
