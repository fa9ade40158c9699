/*
 * Extension helpers over ExcelDna's ExcelReference for addressing, reshaping and writing cell
 * blocks, plus a cached screen-updating switch. Resize and Offset return new references on the
 * same sheet, and Fill combines them to place sub-blocks. Fill writes from the range's top-left
 * cell at the array's own size, Clear reuses it with nulls, and selection is deferred through
 * QueueAsMacro.
 */
using ExcelDna.Integration;

namespace Broadcast.AddIn
{
    public static class XLRange
    {
        private static bool _screenUpdating = true;

        public static bool ScreenUpdating
        {
            get { return _screenUpdating; }
            set
            {
                object result;
                // If Excel rejects xlcEcho, the cached value stays unchanged, so the getter, which
                // never asks Excel, keeps reporting the old state.
                if (XlCall.TryExcel(XlCall.xlcEcho, out result, value) != XlCall.XlReturn.XlReturnSuccess)
                    return;

                _screenUpdating = value;
            }
        }

        /// <summary>
        /// Builds an R1C1 address of the top-left cell only, for example "'Plan1'!R1C1" for the
        /// sheet's first cell, since RowFirst and ColumnFirst are zero-based; returns empty for a
        /// null range or unknown sheet.
        /// </summary>
        public static string Address(this ExcelReference range)
        {
            if (range == null)
                return string.Empty;

            object sheetName;
            XlCall.TryExcel(XlCall.xlSheetNm, out sheetName, range);

            if (sheetName == null)
                return string.Empty;

            string sheetNameFormat = "'{0}'!R{1}C{2}";
            return string.Format(sheetNameFormat, sheetName.ToString(), range.RowFirst + 1, range.ColumnFirst + 1);
        }

        /// <summary>
        /// Writes a rows by columns array of nulls through Fill, and with ignoreFirstCell the
        /// top-left cell keeps its content.
        /// </summary>
        public static void Clear(this ExcelReference range, int rows, int columns, bool ignoreFirstCell = false)
        {
            range.Fill(new object[rows, columns], ignoreFirstCell);
        }

        public static ExcelReference Resize(this ExcelReference range, int rows, int cols)
        {
            // Sizes below 1 become 1 and the top-left corner stays, so Resize(r, 0, 3) on a block
            // starting at row 5, column 2 spans row 5 and columns 2 to 4.
            if (rows < 1)
                rows = 1;
            if (cols < 1)
                cols = 1;
            return new ExcelReference(range.RowFirst, range.RowFirst + rows - 1, range.ColumnFirst, range.ColumnFirst + cols - 1, range.SheetId);
        }

        public static ExcelReference Offset(this ExcelReference range, int rows, int cols)
        {
            return new ExcelReference(range.RowFirst + rows, range.RowLast + rows, range.ColumnFirst + cols, range.ColumnLast + cols, range.SheetId);
        }

        public static void Fill(this ExcelReference range, object[,] values, bool ignoreFirstCell = false)
        {
            if (range == null || values == null)
                return;

            // The array's size, not the range's, sets how many cells are written.
            int rows = values.GetLength(0);
            int columns = values.GetLength(1);

            if (rows <= 0 || columns <= 0)
                return;

            if (rows == 1 && columns == 1 && ignoreFirstCell)
                return;

            try
            {
                int x = range.RowFirst;
                int y = range.ColumnFirst;
                var first = new ExcelReference(x, x + rows - 1, y, y + columns - 1, range.SheetId);

                if (ignoreFirstCell)
                {
                    // Take a 3 by 2 array with ignoreFirstCell: values[0,1] goes to the cell right
                    // of the top-left, then rows 1 to 2 go to the 2 by 2 block below, so only the
                    // top-left cell is left untouched.
                    if (columns > 1)
                    {
                        object[,] line = new object[1, columns - 1];
                        for (int column = 0; column < columns - 1; ++column)
                            line[0, column] = values[0, column + 1];
                        Resize(first.Offset(0, 1), 1, columns - 1).SetValue(line);
                    }

                    if (rows > 1)
                    {
                        object[,] rest = new object[rows - 1, columns];
                        for (int row = 1; row < rows; ++row)
                            for (int column = 0; column < columns; ++column)
                                rest[row - 1, column] = values[row, column];
                        Resize(first.Offset(1, 0), rows - 1, columns).SetValue(rest);
                    }
                }
                else
                    first.SetValue(values);

                // Selects the top row of the written block, on the sheet it was written to.
                var selectedRange = new ExcelReference(first.RowFirst, first.RowFirst, first.ColumnFirst, first.ColumnLast, first.SheetId);

                ExcelAsyncUtil.QueueAsMacro(() => SetSelected(selectedRange));
            }
            catch (System.Exception exc)
            {
                // Write errors are logged and not rethrown, so callers get no signal that the
                // write failed.
                Log.Error(exc, false);
            }
        }

        /// <summary>
        /// Runs the action on Excel's thread, where cells may be written; it is queued as a macro,
        /// so it runs after the current call returns.
        /// </summary>
        public static void ExecuteApplication(ExcelAction action)
        {
            if (action == null)
                return;

            ExcelAsyncUtil.QueueAsMacro(action);
        }

        public static void SetSelected(this ExcelReference range)
        {
            // Calls xlcSelect directly, so it needs a context where Excel accepts commands, and
            // Fill reaches it only through QueueAsMacro.
            XlCall.Excel(XlCall.xlcSelect, range);
        }
    }
}
