/*
 * Declares a format provider that converts a value for one grid cell, set through its row, column
 * and grid, plus a progress text mode.
 */
using System;
using System.Windows.Forms;
using ExcelDna.Integration;

namespace Broadcast.AddIn.Controls
{
    public interface IFormatConverter : IFormatProvider
    {
        int RowIndex { get; set; }
        int ColumnIndex { get; set; }
        DataGridView DataGridView { get; set; }

        object Convert(object value);
    }

    public enum ProgressBarDisplayText
    {
        Percentage, Text
    }
}
