// Stand-in for Excel's object model (the Microsoft.Office.Interop.Excel primary interop assembly) and for
// Microsoft.Office.Core's LanguageSettings: the interfaces and enums the add-in uses, named as Excel names them.
// COM's indexed properties (Range[...], Address[...], International[...], LanguageID[...]) are properties of
// small indexer types. The implementing classes work on the in-memory workbooks of ExcelDna.Host.
using System;

namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID
    {
        msoLanguageIDUI = 2
    }

    public interface LanguageSettings
    {
        LanguageIDIndexer LanguageID { get; }
    }

    public sealed class LanguageIDIndexer
    {
        private readonly Func<MsoAppLanguageID, int> _get;
        internal LanguageIDIndexer(Func<MsoAppLanguageID, int> get) { _get = get; }
        public int this[MsoAppLanguageID id] { get { return _get(id); } }
    }
}

namespace Microsoft.Office.Interop.Excel
{
    using Microsoft.Office.Core;

    /// <summary>
    /// Only automatic and manual are given here; Excel's XlCalculation also has semiautomatic
    /// calculation.
    /// </summary>
    public enum XlCalculation
    {
        xlCalculationAutomatic = -4105,
        xlCalculationManual = -4135
    }

    public enum XlApplicationInternational
    {
        xlListSeparator = 5
    }

    /// <summary>
    /// This enum has no members in this stub, unlike Excel's XlFileFormat, which names the file
    /// formats that SaveAs and Open take.
    /// </summary>
    public enum XlFileFormat
    {
    }

    public enum XlFindLookIn
    {
        xlFormulas = -4123
    }

    public enum XlLookAt
    {
        xlPart = 2
    }

    public enum XlRangeValueDataType
    {
        xlRangeValueDefault = 10
    }

    public enum XlReferenceStyle
    {
        xlA1 = 1
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }

    public enum XlSearchDirection
    {
        xlNext = 1
    }

    public enum XlSearchOrder
    {
        xlByRows = 1
    }

    public interface Application
    {
        Range ActiveCell { get; }
        object ActiveSheet { get; }
        Workbook ActiveWorkbook { get; }
        XlCalculation Calculation { get; set; }
        bool DisplayAlerts { get; set; }
        bool EnableEvents { get; set; }
        bool Interactive { get; set; }
        bool ScreenUpdating { get; set; }
        bool Visible { get; set; }
        int Hwnd { get; }
        double Top { get; }
        double Left { get; }
        double Width { get; }
        double Height { get; }
        InternationalIndexer International { get; }
        LanguageSettings LanguageSettings { get; }
        RTD RTD { get; }
        object Selection { get; }
        Workbooks Workbooks { get; }
        void Calculate();
        void CalculateFull();
        void CalculateFullRebuild();
        void Quit();
    }

    public interface RTD
    {
        int ThrottleInterval { get; set; }
    }

    public interface Workbooks
    {
        Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
            object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null,
            object Editable = null, object Notify = null, object Converter = null, object AddToMru = null, object Local = null,
            object CorruptLoad = null);
        Workbook Add(object Template = null);
    }

    public interface Workbook
    {
        string FullName { get; }
        bool ProtectStructure { get; }
        bool ProtectWindows { get; }
        Sheets Sheets { get; }
        void Save();
        void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange,
            object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null,
            object Local = null);
        void Unprotect(object Password = null);
    }

    public interface Sheets
    {
        int Count { get; }
        /// <summary>A sheet by 1-based position.</summary>
        object this[object Index] { get; }
    }

    public interface Worksheet
    {
        string Name { get; }
        bool ProtectContents { get; }
        bool ProtectDrawingObjects { get; }
        bool ProtectScenarios { get; }
        RangeIndexer Range { get; }
        global::Microsoft.Office.Interop.Excel.Range UsedRange { get; }
        global::Microsoft.Office.Interop.Excel.Range get_Range(object Cell1, object Cell2 = null);
        void Unprotect(object Password = null);
    }

    public interface Range
    {
        /// <summary>The cell at a 1-based row and column of the range (Cells[1, 1]).</summary>
        object this[object RowIndex, object ColumnIndex] { get; }
        Range Cells { get; }
        Range Rows { get; }
        int Count { get; }
        /// <summary>A value, or a 1-based object[,] for several cells; a string starting with "=" written here becomes a formula.</summary>
        object Value2 { get; set; }
        object Formula { get; set; }
        /// <summary>True when the cell is part of an array (here: a formula's spilled block).</summary>
        object HasArray { get; }
        Range CurrentArray { get; }
        object FormulaArray { get; }
        AddressIndexer Address { get; }
        string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
            object External = null, object RelativeTo = null);
        object get_Value(object RangeValueDataType = null);
        void ClearContents();
        /// <summary>
        /// Every argument must be passed here; in Excel's interop assembly all of them but What are
        /// optional, so callers can leave them out.
        /// </summary>
        Range Find(object What, object After, object LookIn, object LookAt, object SearchOrder, XlSearchDirection SearchDirection,
            object MatchCase, object MatchByte, object SearchFormat);
        Range FindNext(object After);
        bool Replace(object What, object Replacement, object LookAt, object SearchOrder, object MatchCase, object MatchByte,
            object SearchFormat, object ReplaceFormat);
        void Dirty();
        void Calculate();
    }

    public sealed class InternationalIndexer
    {
        private readonly Func<object, object> _get;
        internal InternationalIndexer(Func<object, object> get) { _get = get; }
        public object this[object Index] { get { return _get(Index); } }
    }

    public sealed class RangeIndexer
    {
        private readonly Func<object, Range> _get;
        internal RangeIndexer(Func<object, Range> get) { _get = get; }
        public Range this[object Cell1] { get { return _get(Cell1); } }
    }

    public sealed class AddressIndexer
    {
        private readonly Range _range;
        internal AddressIndexer(Range range) { _range = range; }

        public string this[object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
            object External = null, object RelativeTo = null]
        {
            get { return _range.get_Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo); }
        }
    }
}
