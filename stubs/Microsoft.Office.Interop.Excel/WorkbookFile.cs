// Stand-in for Excel's workbook files: loads and saves the in-memory workbooks as .xlsx through ClosedXML.
using System;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using ExcelDna.Host;

namespace Microsoft.Office.Interop.Excel
{
    internal static class WorkbookFile
    {
        /// <summary>Opens the file as a new active workbook; its formulas are calculated as they are put in.</summary>
        public static Book Load(string path)
        {
            using (var file = new XLWorkbook(path))
            {
                var book = new Book(path);
                foreach (IXLWorksheet worksheet in file.Worksheets) book.AddSheet(worksheet.Name);
                AddInHost.Books.Add(book);
                AddInHost.ActiveBook = book;
                foreach (IXLWorksheet worksheet in file.Worksheets)
                {
                    Sheet sheet = book.Sheets.First(s => s.Name == worksheet.Name);
                    // Only the values and formulas of used cells are read; number formats, styles
                    // and defined names in the file are dropped, where Excel would keep them.
                    foreach (IXLCell cell in worksheet.CellsUsed())
                    {
                        int row = cell.Address.RowNumber - 1, column = cell.Address.ColumnNumber - 1;
                        AddInHost.SetBlock(new Ref(sheet, row, column, row, column), cell.HasFormula ? "=" + cell.FormulaA1 : Value(cell.Value));
                    }
                }
                return book;
            }
        }

        /// <summary>Writes the workbook's constants and formulas (not their calculated values) to an .xlsx file.</summary>
        public static void Save(Book book, string path)
        {
            using (var file = new XLWorkbook())
            {
                foreach (Sheet sheet in book.Sheets)
                {
                    IXLWorksheet worksheet = file.Worksheets.Add(sheet.Name);
                    // Cells filled by another formula's spill are skipped, so only the formula at
                    // the block's corner is written, with no cached values for the spilled cells
                    // as Excel would store.
                    foreach (Cell cell in sheet.UsedCells.Where(c => c.SpillOwner == null))
                    {
                        IXLCell target = worksheet.Cell(cell.Row + 1, cell.Column + 1);
                        if (cell.Formula != null) target.FormulaA1 = FileFormula(cell.Formula.Substring(1));
                        else if (cell.Value is double) target.Value = (double)cell.Value;
                        else if (cell.Value is bool) target.Value = (bool)cell.Value;
                        else target.Value = AddInHost.Text(cell.Value);
                    }
                }
                file.SaveAs(path);
            }
        }

        private static object Value(XLCellValue value)
        {
            switch (value.Type)
            {
                case XLDataType.Number: return value.GetNumber();
                case XLDataType.Boolean: return value.GetBoolean();
                case XLDataType.DateTime: return value.GetDateTime().ToOADate();
                case XLDataType.Blank: return null;
                default: return value.ToString();
            }
        }

        /// <summary>Files (and Range.Formula) hold formulas with "," between arguments, as in English Excel.</summary>
        internal static string FileFormula(string formula)
        {
            var sb = new StringBuilder(formula.Length);
            bool inString = false;
            int braces = 0;
            foreach (char c in formula)
            {
                if (c == '"') inString = !inString;
                else if (!inString && c == '{') braces++;
                else if (!inString && c == '}') braces--;
                sb.Append(!inString && braces == 0 && c == ';' ? ',' : c);
            }
            return sb.ToString();
        }
    }
}
