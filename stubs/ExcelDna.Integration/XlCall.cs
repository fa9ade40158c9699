// Stand-in for Excel's C API as Excel-DNA exposes it (XlCall, ExcelReference): the calls are answered by
// ExcelDna.Host.AddInHost against its in-memory workbooks.
using System;
using ExcelDna.Host;

namespace ExcelDna.Integration
{
    public static class XlCall
    {
        /// <summary>
        /// Only success and failure are named here, unlike Excel-DNA's XlReturn, which also names
        /// abort, invalid function, uncalculated cell and other outcomes.
        /// </summary>
        public enum XlReturn
        {
            XlReturnSuccess = 0,
            XlReturnFailed = 32
        }

        public const int xlfCaller = 89;
        public const int xlfGetWorkspace = 186;
        public const int xlfGetDocument = 188;
        public const int xlfEvaluate = 257;
        public const int xlfRtd = 379;
        public const int xlCoerce = 0x4000 | 2;
        public const int xlSet = 0x4000 | 3;
        public const int xlSheetId = 0x4000 | 4;
        public const int xlSheetNm = 0x4000 | 5;
        public const int xlcSelect = 0x8000 | 109;
        public const int xlcEcho = 0x8000 | 141;

        public static object Excel(int xlFunction, params object[] parameters)
        {
            object result;
            XlReturn xlReturn = TryExcel(xlFunction, out result, parameters);
            // Excel-DNA throws XlCallException on a failed call; this stub throws
            // InvalidOperationException instead, so a catch written for XlCallException does not
            // see it.
            if (xlReturn != XlReturn.XlReturnSuccess) throw new InvalidOperationException("XlCall failed: " + xlReturn);
            return result;
        }

        public static XlReturn TryExcel(int xlFunction, out object result, params object[] parameters)
        {
            return AddInHost.Call(xlFunction, parameters ?? new object[0], out result);
        }
    }

    /// <summary>A rectangle of cells on one sheet; rows and columns are 0-based.</summary>
    public class ExcelReference
    {
        public int RowFirst { get; private set; }
        public int RowLast { get; private set; }
        public int ColumnFirst { get; private set; }
        public int ColumnLast { get; private set; }
        public IntPtr SheetId { get; private set; }

        /// <summary>A reference on the active sheet.</summary>
        public ExcelReference(int rowFirst, int rowLast, int columnFirst, int columnLast)
            : this(rowFirst, rowLast, columnFirst, columnLast, (IntPtr)XlCall.Excel(XlCall.xlSheetId))
        {
        }

        public ExcelReference(int rowFirst, int rowLast, int columnFirst, int columnLast, IntPtr sheetId)
        {
            RowFirst = rowFirst;
            RowLast = rowLast;
            ColumnFirst = columnFirst;
            ColumnLast = columnLast;
            SheetId = sheetId;
        }

        /// <summary>The cell's value, or a 0-based object[,] for several cells.</summary>
        public object GetValue()
        {
            return XlCall.Excel(XlCall.xlCoerce, this);
        }

        /// <summary>Writes a value, or a block from an array; a string starting with "=" becomes a formula.</summary>
        public bool SetValue(object value)
        {
            object result;
            return XlCall.TryExcel(XlCall.xlSet, out result, this, value) == XlCall.XlReturn.XlReturnSuccess;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ExcelReference;
            return !ReferenceEquals(other, null) && other.RowFirst == RowFirst && other.RowLast == RowLast
                && other.ColumnFirst == ColumnFirst && other.ColumnLast == ColumnLast && other.SheetId == SheetId;
        }

        public override int GetHashCode()
        {
            return ((RowFirst * 397 ^ RowLast) * 397 ^ ColumnFirst) * 397 ^ ColumnLast ^ SheetId.GetHashCode();
        }

        public static bool operator ==(ExcelReference left, ExcelReference right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(ExcelReference left, ExcelReference right)
        {
            return !(left == right);
        }
    }
}
