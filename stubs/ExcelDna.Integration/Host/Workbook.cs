// Stand-in for Excel's workbooks: the in-memory books, sheets and cells that the C API stand-in (XlCall,
// ExcelReference) and the object-model stand-in (Microsoft.Office.Interop.Excel) both work on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ExcelDna.Host
{
    public class Book
    {
        public string FullName { get; set; }
        public string Name { get { return Path.GetFileName(FullName); } }
        public List<Sheet> Sheets { get; private set; }
        public Sheet ActiveSheet { get; set; }

        public Book(string fullName)
        {
            FullName = fullName;
            Sheets = new List<Sheet>();
        }

        public Sheet AddSheet(string name)
        {
            var sheet = new Sheet(this, name);
            Sheets.Add(sheet);
            if (ActiveSheet == null) ActiveSheet = sheet;
            return sheet;
        }
    }

    public class Sheet
    {
        private static int _lastId;
        internal readonly Dictionary<long, Cell> Cells = new Dictionary<long, Cell>();

        public Book Book { get; private set; }
        public string Name { get; private set; }
        public IntPtr Id { get; private set; }
        /// <summary>The selected rectangle, 0-based: row, column, last row, last column.</summary>
        public int[] Selection = { 0, 0, 0, 0 };

        internal Sheet(Book book, string name)
        {
            Book = book;
            Name = name;
            Id = (IntPtr)System.Threading.Interlocked.Increment(ref _lastId);
        }

        /// <summary>The cell at a 0-based row and column, or null where nothing was ever written.</summary>
        public Cell this[int row, int column]
        {
            get { Cell cell; Cells.TryGetValue(Key(row, column), out cell); return cell; }
        }

        internal Cell GetOrAdd(int row, int column)
        {
            Cell cell = this[row, column];
            if (cell == null) Cells[Key(row, column)] = cell = new Cell(this, row, column);
            return cell;
        }

        /// <summary>Cells holding a value or a formula, by rows.</summary>
        public IEnumerable<Cell> UsedCells
        {
            get { return Cells.Values.Where(c => !c.IsEmpty).OrderBy(c => c.Row).ThenBy(c => c.Column).ToList(); }
        }

        private static long Key(int row, int column)
        {
            return ((long)row << 16) | (uint)column;
        }
    }

    public class Cell
    {
        public Sheet Sheet { get; private set; }
        public int Row { get; private set; }
        public int Column { get; private set; }
        /// <summary>The formula text ("=...") or null for a constant.</summary>
        public string Formula { get; internal set; }
        /// <summary>null (empty), double, string, bool or ExcelError.</summary>
        public object Value { get; internal set; }

        internal bool Dirty;
        internal HashSet<Link> Links = new HashSet<Link>();
        internal List<Ref> Refs = new List<Ref>();
        internal Cell SpillOwner;
        internal List<Cell> Spill = new List<Cell>();

        internal Cell(Sheet sheet, int row, int column)
        {
            Sheet = sheet;
            Row = row;
            Column = column;
        }

        public bool IsEmpty { get { return Formula == null && Value == null; } }
    }

    /// <summary>A rectangle on a sheet, 0-based, as a formula refers to it.</summary>
    internal sealed class Ref
    {
        public readonly Sheet Sheet;
        public readonly int Row1, Column1, Row2, Column2;

        public Ref(Sheet sheet, int row1, int column1, int row2, int column2)
        {
            Sheet = sheet;
            Row1 = Math.Min(row1, row2);
            Row2 = Math.Max(row1, row2);
            Column1 = Math.Min(column1, column2);
            Column2 = Math.Max(column1, column2);
        }

        public bool Contains(Cell cell)
        {
            return cell.Sheet == Sheet && cell.Row >= Row1 && cell.Row <= Row2 && cell.Column >= Column1 && cell.Column <= Column2;
        }
    }

    /// <summary>A value that cells show from outside the sheet: an RTD topic or an observable.</summary>
    internal sealed class Link
    {
        public string Key;
        public object Value;
        public bool Dirty;
        public readonly HashSet<Cell> Cells = new HashSet<Cell>();
        public Action Pull;
        public Action Disconnect;
        public object Owner;
    }
}
