// Stand-in for Excel's object model: the classes behind the interfaces, over the in-memory workbooks that the
// Excel-DNA stand-in (ExcelDna.Host.AddInHost) calculates. Rows and columns are 1-based here, 0-based underneath.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ExcelDna.Host;
using ExcelDna.Integration;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>The Excel application the host hands to the add-in's OnConnection.</summary>
    public class ApplicationClass : Application, LanguageSettings, RTD, Workbooks
    {
        /// <summary>Handle of the host's main window, which dialogs take as their owner.</summary>
        public int Hwnd { get; set; }
        public double Top { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public int LanguageIdUI { get; set; } = 1046;
        public bool DisplayAlerts { get; set; } = true;
        public bool EnableEvents { get; set; } = true;
        public bool Interactive { get; set; } = true;
        public bool ScreenUpdating { get; set; } = true;
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Here the active cell is always the top-left cell of the selection. In Excel it can be
        /// any cell inside the selection.
        /// </summary>
        public Range ActiveCell
        {
            get { Sheet s = AddInHost.ActiveSheet; return new RangeClass(s, s.Selection[0], s.Selection[1], s.Selection[0], s.Selection[1]); }
        }

        public object Selection
        {
            get { Sheet s = AddInHost.ActiveSheet; return new RangeClass(s, s.Selection[0], s.Selection[1], s.Selection[2], s.Selection[3]); }
        }

        public object ActiveSheet
        {
            get { return AddInHost.ActiveBook == null ? null : new WorksheetClass(AddInHost.ActiveSheet); }
        }

        public Workbook ActiveWorkbook
        {
            get { return AddInHost.ActiveBook == null ? null : new WorkbookClass(AddInHost.ActiveBook); }
        }

        public XlCalculation Calculation
        {
            get { return AddInHost.ManualCalculation ? XlCalculation.xlCalculationManual : XlCalculation.xlCalculationAutomatic; }
            set
            {
                bool wasManual = AddInHost.ManualCalculation;
                AddInHost.ManualCalculation = value == XlCalculation.xlCalculationManual;
                if (wasManual && !AddInHost.ManualCalculation) AddInHost.Calculate();
            }
        }

        public InternationalIndexer International
        {
            // Only xlListSeparator gives a value here and every other index gives null, whereas
            // Excel answers each International index.
            get { return new InternationalIndexer(i => Equals(i, XlApplicationInternational.xlListSeparator) ? AddInHost.ListSeparator : null); }
        }

        public LanguageSettings LanguageSettings { get { return this; } }

        LanguageIDIndexer LanguageSettings.LanguageID
        {
            // Every language ID kind asked for gives LanguageIdUI here, unlike Office, which
            // answers the install, UI and help languages separately.
            get { return new LanguageIDIndexer(id => LanguageIdUI); }
        }

        public RTD RTD { get { return this; } }

        int RTD.ThrottleInterval
        {
            get { return AddInHost.ThrottleInterval; }
            set { AddInHost.ThrottleInterval = value; }
        }

        public Workbooks Workbooks { get { return this; } }

        /// <summary>Opens a workbook file (.xlsx), or makes it active again when it is open already.</summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
            object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null,
            object Editable = null, object Notify = null, object Converter = null, object AddToMru = null, object Local = null,
            object CorruptLoad = null)
        {
            string path = System.IO.Path.GetFullPath(Filename);
            Book book = AddInHost.Books.FirstOrDefault(b => string.Equals(b.FullName, path, StringComparison.OrdinalIgnoreCase));
            if (book == null) book = WorkbookFile.Load(path);
            AddInHost.ActiveBook = book;
            return new WorkbookClass(book);
        }

        /// <summary>
        /// Template is ignored here, unlike Excel, which bases the new workbook on the template
        /// given.
        /// </summary>
        public Workbook Add(object Template = null)
        {
            return new WorkbookClass(AddInHost.NewBook());
        }

        public void Calculate() { AddInHost.Calculate(); }
        public void CalculateFull() { AddInHost.CalculateFull(); }
        /// <summary>
        /// This does the same as CalculateFull here, while Excel also rebuilds its dependency tree
        /// before calculating.
        /// </summary>
        public void CalculateFullRebuild() { AddInHost.CalculateFull(); }

        /// <summary>Only XLApp.TryQuit names it, for a separate Excel process; the host here is not one to quit.</summary>
        public void Quit() { }
    }

    public class WorkbookClass : Workbook, Sheets
    {
        internal readonly Book Book;
        internal WorkbookClass(Book book) { Book = book; }

        public string FullName { get { return Book.FullName; } }
        /// <summary>
        /// These are fixed at false and Unprotect below does nothing, whereas Excel reports and
        /// removes the workbook's actual protection.
        /// </summary>
        public bool ProtectStructure { get { return false; } }
        public bool ProtectWindows { get { return false; } }
        public Sheets Sheets { get { return this; } }
        int Sheets.Count { get { return Book.Sheets.Count; } }

        object Sheets.this[object Index]
        {
            // Only a numeric 1-based index works here. A sheet name, which Excel also accepts,
            // throws in Convert.ToInt32.
            get { return new WorksheetClass(Book.Sheets[Convert.ToInt32(Index) - 1]); }
        }

        public void Save() { WorkbookFile.Save(Book, Book.FullName); }

        public void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange,
            object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null,
            object Local = null)
        {
            // FileFormat and the other options are ignored here, unlike Excel, which saves in the
            // format asked for.
            string path = Filename as string ?? Book.FullName;
            WorkbookFile.Save(Book, path);
            Book.FullName = System.IO.Path.GetFullPath(path);
        }

        public void Unprotect(object Password = null) { }
    }

    public class WorksheetClass : Worksheet
    {
        internal readonly Sheet Sheet;
        internal WorksheetClass(Sheet sheet) { Sheet = sheet; }

        public string Name { get { return Sheet.Name; } }
        public bool ProtectContents { get { return false; } }
        public bool ProtectDrawingObjects { get { return false; } }
        public bool ProtectScenarios { get { return false; } }
        public RangeIndexer Range { get { return new RangeIndexer(c => get_Range(c)); } }

        /// <summary>The range an address names ("A1", "A1:C3"); the callers give no second cell.</summary>
        public Range get_Range(object Cell1, object Cell2 = null)
        {
            return RangeClass.Parse(Sheet, Cell1.ToString());
        }

        /// <summary>From the first to the last row and column holding a value or formula (A1 on an empty sheet).</summary>
        public Range UsedRange
        {
            get
            {
                List<Cell> used = Sheet.UsedCells.ToList();
                if (used.Count == 0) return new RangeClass(Sheet, 0, 0, 0, 0);
                return new RangeClass(Sheet, used.Min(c => c.Row), used.Min(c => c.Column), used.Max(c => c.Row), used.Max(c => c.Column));
            }
        }

        public void Unprotect(object Password = null) { }
    }

    public class RangeClass : Range
    {
        internal readonly Sheet Sheet;
        internal readonly int Row1, Column1, Row2, Column2;
        private readonly bool _rows;
        private Func<Cell, bool> _findMatch;

        internal RangeClass(Sheet sheet, int row1, int column1, int row2, int column2, bool rows = false)
        {
            Sheet = sheet;
            Row1 = row1;
            Column1 = column1;
            Row2 = row2;
            Column2 = column2;
            _rows = rows;
        }

        internal static RangeClass Parse(Sheet sheet, string address)
        {
            Ref r = ExcelDna.Host.Formula.ParseReference(address, sheet);
            if (r == null) throw new ArgumentException("Not a cell address: " + address);
            return new RangeClass(r.Sheet, r.Row1, r.Column1, r.Row2, r.Column2);
        }

        public object this[object RowIndex, object ColumnIndex]
        {
            get
            {
                int row = Row1 + Convert.ToInt32(RowIndex) - 1, column = Column1 + Convert.ToInt32(ColumnIndex) - 1;
                return new RangeClass(Sheet, row, column, row, column);
            }
        }

        public Range Cells { get { return new RangeClass(Sheet, Row1, Column1, Row2, Column2); } }
        public Range Rows { get { return new RangeClass(Sheet, Row1, Column1, Row2, Column2, true); } }
        public int Count { get { return (Row2 - Row1 + 1) * (_rows ? 1 : Column2 - Column1 + 1); } }

        private IEnumerable<Cell> UsedCells
        {
            get { return Sheet.UsedCells.Where(c => c.Row >= Row1 && c.Row <= Row2 && c.Column >= Column1 && c.Column <= Column2); }
        }

        private object Get(Func<Cell, object> read)
        {
            if (Row1 == Row2 && Column1 == Column2) return read(Sheet[Row1, Column1]);
            var array = (object[,])Array.CreateInstance(typeof(object), new[] { Row2 - Row1 + 1, Column2 - Column1 + 1 }, new[] { 1, 1 });
            for (int i = Row1; i <= Row2; i++)
                for (int j = Column1; j <= Column2; j++) array[i - Row1 + 1, j - Column1 + 1] = read(Sheet[i, j]);
            return array;
        }

        private void Set(object value)
        {
            AddInHost.SetBlock(new Ref(Sheet, Row1, Column1, Row2, Column2), value);
        }

        /// <summary>Errors read as COM error codes (Int32), as through COM.</summary>
        public object Value2
        {
            get
            {
                return Get(c =>
                {
                    object v = c == null ? null : c.Value;
                    return v is ExcelError ? (object)(unchecked((int)0x800A07D0) + (int)(ExcelError)v) : v;
                });
            }
            set { Set(value); }
        }

        /// <summary>As in Excel, in English syntax ("," between arguments) whatever the list separator the cell was typed with.</summary>
        public object Formula
        {
            get { return Get(c => c == null ? string.Empty : c.Formula != null ? "=" + WorkbookFile.FileFormula(c.Formula.Substring(1)) : AddInHost.Text(c.Value)); }
            set { Set(value); }
        }

        /// <summary>The formula cell whose array result the first cell shows, or null.</summary>
        private Cell ArrayOwner
        {
            get
            {
                Cell cell = Sheet[Row1, Column1];
                Cell owner = cell == null ? null : cell.SpillOwner ?? cell;
                return owner != null && owner.Spill.Count > 0 ? owner : null;
            }
        }

        public object HasArray { get { return ArrayOwner != null; } }

        public Range CurrentArray
        {
            get
            {
                Cell owner = ArrayOwner;
                if (owner == null) return null;
                return new RangeClass(Sheet, owner.Row, owner.Column, owner.Spill.Max(c => c.Row), owner.Spill.Max(c => c.Column));
            }
        }

        public object FormulaArray
        {
            get { Cell owner = ArrayOwner; return owner == null ? null : "=" + WorkbookFile.FileFormula(owner.Formula.Substring(1)); }
        }

        /// <summary>
        /// RangeValueDataType is ignored and the result is the same as Value2, whereas Excel's
        /// Value gives dates as DateTime and currency as Decimal.
        /// </summary>
        public object get_Value(object RangeValueDataType = null)
        {
            return Value2;
        }

        public AddressIndexer Address { get { return new AddressIndexer(this); } }

        /// <summary>
        /// ReferenceStyle, External and RelativeTo are ignored, so the address is always in A1
        /// style with no book or sheet. Excel honours xlR1C1 and External.
        /// </summary>
        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
            object External = null, object RelativeTo = null)
        {
            bool rowAbsolute = RowAbsolute == null || RowAbsolute is System.Reflection.Missing || Convert.ToBoolean(RowAbsolute);
            bool columnAbsolute = ColumnAbsolute == null || ColumnAbsolute is System.Reflection.Missing || Convert.ToBoolean(ColumnAbsolute);
            Func<int, int, string> cell = (r, c) => (columnAbsolute ? "$" : "") + ExcelDna.Host.Formula.ColumnName(c) + (rowAbsolute ? "$" : "") + (r + 1);
            string address = cell(Row1, Column1);
            return Row1 == Row2 && Column1 == Column2 ? address : address + ":" + cell(Row2, Column2);
        }

        public void ClearContents()
        {
            foreach (Cell cell in UsedCells.ToList()) AddInHost.SetBlock(new Ref(Sheet, cell.Row, cell.Column, cell.Row, cell.Column), null);
        }

        /// <summary>The next cell after After (or after the first cell) whose formula (or value text) holds What (xlFormulas, xlPart,
        /// the only look-in and look-at the callers ask for), wrapping round; null when none.</summary>
        public Range Find(object What, object After, object LookIn, object LookAt, object SearchOrder, XlSearchDirection SearchDirection,
            object MatchCase, object MatchByte, object SearchFormat)
        {
            // LookIn, LookAt, SearchOrder and SearchDirection are ignored, so the search always
            // goes by rows, forward, matching part of the text. Excel follows those arguments.
            string what = AddInHost.Text(What);
            StringComparison comparison = Equals(MatchCase, true) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            _findMatch = c => (c.Formula ?? AddInHost.Text(c.Value)).IndexOf(what, comparison) >= 0;
            return FindNext(After);
        }

        public Range FindNext(object After)
        {
            if (_findMatch == null) return null;
            var after = After as RangeClass;
            // The Find settings live only on this range and on the ranges it returns, and before
            // any Find this gives null. Excel keeps the last Find's settings, so FindNext on any
            // range continues that search.
            int row = after != null ? after.Row1 : Row1, column = after != null ? after.Column1 : Column1;
            List<Cell> found = UsedCells.Where(_findMatch).ToList();
            Cell next = found.FirstOrDefault(c => c.Row > row || (c.Row == row && c.Column > column)) ?? found.FirstOrDefault();
            if (next == null) return null;
            return new RangeClass(Sheet, next.Row, next.Column, next.Row, next.Column) { _findMatch = _findMatch };
        }

        /// <summary>Replaces What by Replacement inside the formulas (and texts) of the range's cells.</summary>
        public bool Replace(object What, object Replacement, object LookAt, object SearchOrder, object MatchCase, object MatchByte,
            object SearchFormat, object ReplaceFormat)
        {
            // LookAt and SearchOrder are ignored, so What is replaced wherever it appears in the
            // text, unlike Excel with xlWhole.
            string what = AddInHost.Text(What), replacement = AddInHost.Text(Replacement);
            var pattern = new Regex(Regex.Escape(what), Equals(MatchCase, true) ? RegexOptions.None : RegexOptions.IgnoreCase);
            foreach (Cell cell in UsedCells.ToList())
            {
                string text = cell.Formula ?? cell.Value as string;
                if (text == null || !pattern.IsMatch(text)) continue;
                AddInHost.SetBlock(new Ref(Sheet, cell.Row, cell.Column, cell.Row, cell.Column), pattern.Replace(text, replacement.Replace("$", "$$")));
            }
            return true;
        }

        public void Dirty()
        {
            foreach (Cell cell in UsedCells) cell.Dirty = true;
        }

        public void Calculate()
        {
            AddInHost.Recalculate(UsedCells.Where(c => c.Formula != null));
        }
    }
}
