/*
 * Shows status records in a read-only grid of three text columns (timestamp, key and message),
 * each bound through DataPropertyName to a property name taken from BcLinkStatus. The constructor
 * does nothing, so a caller must run InitializeComponent to get the columns and the context menu.
 * Both menu items call SetClipboardContent from the base grid, differing only in the flag they
 * pass.
 */
namespace Broadcast.AddIn.Controls
{
    using Broadcast.AddIn.Business;
    using Broadcast.AddIn.Contributor;
    using Broadcast.AddIn.Controls.Function;
    using Broadcast.AddIn.Properties;
    using System;
    using System.Windows.Forms;

    public class StatusGrid : DataGridVirtual
    {
        public DataGridViewTextBoxColumn DateTimeColumn;
        public DataGridViewTextBoxColumn KeyColumn;
        public DataGridViewTextBoxColumn MessageColumn;

        /// <summary>
        /// Leaves the grid empty. Calling InitializeComponent twice would add a second set of three
        /// columns.
        /// </summary>
        public StatusGrid()
        {
        }

        public void InitializeComponent()
        {
            base.EditMode = DataGridViewEditMode.EditProgrammatically;
            base.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.DateTimeColumn = CreateDateTimeColumn();
            this.KeyColumn = CreateKeyColumn();
            this.MessageColumn = CreateMessageColumn();
            base.Columns.AddRange(new DataGridViewColumn[] { this.DateTimeColumn, this.KeyColumn, this.MessageColumn });
            this.CreateContextMenu();
        }

        public static DataGridViewTextBoxColumn CreateDateTimeColumn()
        {
            DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
            // With AutoSizeMode None this column keeps its fixed width of 115 pixels while the
            // grid's Fill mode spreads the rest. The key column does the same at 120.
            column.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            column.Width = 115;
            column.HeaderText = "ts";
            column.DataPropertyName = BcLinkStatus.DateTimeProperty;
            // A null timestamp shows as a blank cell, and a blank cell maps back to an empty
            // string rather than null.
            column.DefaultCellStyle.NullValue = string.Empty;
            column.DefaultCellStyle.DataSourceNullValue = string.Empty;
            column.ReadOnly = true;
            column.Resizable = DataGridViewTriState.True;
            return column;
        }

        public static DataGridViewTextBoxColumn CreateKeyColumn()
        {
            DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
            column.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            column.Width = 120;
            column.HeaderText = "key";
            column.DataPropertyName = BcLinkStatus.KeyProperty;
            column.DefaultCellStyle.NullValue = string.Empty;
            column.DefaultCellStyle.DataSourceNullValue = string.Empty;
            column.ReadOnly = true;
            column.Resizable = DataGridViewTriState.True;
            return column;
        }

        public static DataGridViewTextBoxColumn CreateMessageColumn()
        {
            DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
            // Fill makes message the only column that grows with the grid, taking whatever width
            // the two fixed columns leave.
            column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            column.Width = 130;
            column.HeaderText = "message";
            column.DataPropertyName = BcLinkStatus.MessageProperty;
            column.DefaultCellStyle.NullValue = string.Empty;
            column.DefaultCellStyle.DataSourceNullValue = string.Empty;
            column.ReadOnly = true;
            column.Resizable = DataGridViewTriState.True;
            return column;
        }

        private void CreateContextMenu()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            ToolStripMenuItem copySelectedRows = new ToolStripMenuItem
            {
                Text = "copy selected rows"
            };
            copySelectedRows.Click += new EventHandler(this.copySelectedRowsMenuClick);
            ToolStripMenuItem copyAll = new ToolStripMenuItem
            {
                Text = "copy all"
            };
            copyAll.Click += new EventHandler(this.copyAllMenuClick);
            menu.Items.AddRange(new ToolStripMenuItem[] { copySelectedRows, copyAll });
            base.ContextMenuStrip = menu;
        }

        private void copyAllMenuClick(object sender, EventArgs e)
        {
            // Passes true, while the selected-rows item passes false.
            this.SetClipboardContent(true);
        }

        private void copySelectedRowsMenuClick(object sender, EventArgs e)
        {
            this.SetClipboardContent(false);
        }
    }
}
