/*
 * A DataGridView base that fixes the grid's layout and catches data errors. Users cannot add rows,
 * resize or reorder columns, and every data error is logged rather than shown in a dialog or
 * rethrown. The internal column fields are declared but not assigned here, so derived grids fill
 * them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AESpcNET;
using Broadcast.AddIn.Caching;
using Broadcast.AddIn.Converter;
using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Integration;

namespace Broadcast.AddIn.Controls
{
    public class DataGridViewBase : DataGridView
    {
        internal DataGridViewColumn _sortedColumn;
        internal bool Initialized;
        internal DataGridViewComboBoxColumn GroupTypeColumn;
        internal DataGridViewTimePickerColumn EndTimeColumn;
        internal DataGridViewButtonDeleteColumn DeleteColumn;
        internal DataGridViewTextBoxColumn SymbolColumn;
        internal DataGridViewTextBoxColumn FieldColumn;
        internal DataGridViewComboBoxColumn ValueTypeColumn;
        internal DataGridViewComboBoxColumn InitialComparerColumn;
        internal DataGridViewTextBoxColumn InitialValueColumn;
        internal DataGridViewNumericUpDownColumn MinutesColumn;

        public DataGridViewBase()
        {
            // With this off the grid shows no blank new row, so rows come only from code or
            // binding.
            AllowUserToAddRows = false;
            // Every grid builds its own columns, so binding a list adds none for its other properties.
            AutoGenerateColumns = false;
            BackgroundColor = SystemColors.Window;
            BorderStyle = BorderStyle.None;
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            RowHeadersVisible = false;
            RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            AllowUserToOrderColumns = false;
            AllowUserToResizeColumns = false;
            AllowUserToResizeRows = false;
        }

        protected override void OnDataError(bool displayErrorDialogIfNoHandler, DataGridViewDataErrorEventArgs e)
        {
            // Passing false to the base call stops the default error dialog even when no DataError
            // handler is attached.
            displayErrorDialogIfNoHandler = false;
            e.Cancel = true;
            // Stops the grid from rethrowing the error, so logging it is the only handling.
            e.ThrowException = false;
            Log.Error(e.Exception, false);
            // The base call still raises DataError, so subscribers see the event with these
            // settings already applied.
            base.OnDataError(displayErrorDialogIfNoHandler, e);
        }
    }
}
