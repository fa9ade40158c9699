using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;

namespace Broadcast.AddIn.Converter
{
    /// <summary>
    /// Converts a workbook for the converter wizard. Cells: every formula of every worksheet is
    /// offered to the formula converters (DDE, AE.RTD, AeStockQuote); a formula that names a
    /// converter's FormulaBase but is not rewritten goes to UnConvertedList. Macros: the lines of
    /// the VBA modules go through the macro converter. VbaMacro tells whether the workbook has
    /// VBA code at all, as far as Excel lets it be read.
    /// </summary>
    public class BroadcastConverter
    {
        #region Field lists

        /// <summary>
        /// Fields written across a converted quote row, by instrument type; the first entry
        /// heads the symbol column.
        /// </summary>
        public static string[] StockFieldArray { get; } = { "ATIVO", "ULT", "VAR", "ABE", "MAX", "MIN", "FEC", "VOL", "NEG", "HOR" };

        public static string[] MarketFieldArray { get; } = { "ATIVO", "ULT", "VAR", "ABE", "MAX", "MIN", "FEC", "HOR" };

        public static string[] TaxFieldArray { get; } = { "ATIVO", "ULT", "VAR", "FEC", "HOR" };

        #endregion

        private readonly IWin32Window _owner;
        private readonly List<IFormulaConverter> _formulaConverters = new List<IFormulaConverter>();
        private readonly IMacroConverter _macroConverter = new DDEMacroConverter();

        /// <summary>
        /// The owner is the window password prompts for protected worksheets belong to.
        /// </summary>
        public BroadcastConverter(IWin32Window owner)
        {
            _owner = owner;
            UnConvertedList = new BindingList<UnConvertedCell>();

            // A converter whose setup fails (its patterns come from hidden strings) is left out,
            // so the others still run.
            foreach (Func<IFormulaConverter> create in new Func<IFormulaConverter>[] { () => new DDEConverter(), () => new RTDConverter(), () => new StockQuoteConverter() })
            {
                try
                {
                    _formulaConverters.Add(create());
                }
                catch (Exception exception)
                {
                    Log.Error(exception, false);
                }
            }
        }

        public Action<int, string> ReportProgress { get; set; }

        public ConversionType ConversionType { get; set; }

        public BindingList<UnConvertedCell> UnConvertedList { get; private set; }

        public bool VbaMacro { get; private set; }

        /// <summary>
        /// Returns false with the exception when the conversion stops on an error.
        /// </summary>
        public bool Convert(Workbook workbook, ref Exception exception)
        {
            try
            {
                if (workbook == null)
                {
                    throw new ArgumentNullException("workbook");
                }

                if (ConversionType.HasFlag(ConversionType.Cells))
                {
                    ConvertCells(workbook);
                }

                ConvertMacros(workbook);
                Report(100, string.Empty);
                return true;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }

        #region Cells

        private void ConvertCells(Workbook workbook)
        {
            string password = string.Empty;
            int count = workbook.Sheets.Count;

            for (int index = 1; index <= count; index++)
            {
                Worksheet worksheet = workbook.Sheets[index] as Worksheet;
                if (worksheet == null)
                {
                    continue;
                }

                Report((index - 1) * 100 / count, worksheet.Name);

                // A protected sheet is written only after its password is given; otherwise its
                // formulas are listed as not converted.
                bool editable = !worksheet.IsWorksheetProtected() || worksheet.TryUnProtect(ref password, _owner as Control);

                Range usedRange = worksheet.UsedRange;
                int rows = usedRange.Rows.Count;
                int columns = usedRange.Count / rows;

                for (int row = 1; row <= rows; row++)
                {
                    for (int column = 1; column <= columns; column++)
                    {
                        Range cell = usedRange.Cells[row, column] as Range;
                        string formula = cell != null ? cell.Formula as string : null;

                        if (formula != null && formula.StartsWith("="))
                        {
                            ConvertCell(worksheet, cell, formula, editable);
                        }
                    }
                }
            }
        }

        private void ConvertCell(Worksheet worksheet, Range cell, string formula, bool editable)
        {
            bool candidate = false;

            foreach (IFormulaConverter converter in _formulaConverters)
            {
                string result;
                Exception error;

                if (!string.IsNullOrEmpty(converter.FormulaBase) && formula.IndexOf(converter.FormulaBase, StringComparison.OrdinalIgnoreCase) > -1)
                {
                    candidate = true;
                }

                if (!editable)
                {
                    continue;
                }

                // A cell of an array formula is converted with its whole array.
                if (true.Equals(cell.HasArray))
                {
                    if (converter.TryConvertArray(cell.CurrentArray, cell.FormulaArray as string))
                    {
                        return;
                    }
                }
                else if (converter.TryConvert(worksheet, formula, out result) && result != formula && cell.SetFormula(result, out error))
                {
                    return;
                }
            }

            if (candidate)
            {
                UnConvertedList.Add(new UnConvertedCell(cell.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing), formula));
            }
        }

        #endregion

        #region Macros

        /// <summary>
        /// Reads the VBA project late bound; when there is none, or Excel refuses access to it,
        /// nothing is converted and VbaMacro stays false.
        /// </summary>
        private void ConvertMacros(Workbook workbook)
        {
            object components;

            try
            {
                components = Get(Get(workbook, "VBProject"), "VBComponents");
            }
            catch (Exception exception)
            {
                Log.Warning("VBA project not read: {0}", exception.Message);
                return;
            }

            int count = (int)Get(components, "Count");

            for (int index = 1; index <= count; index++)
            {
                object module = Get(Call(components, "Item", index), "CodeModule");
                int lines = (int)Get(module, "CountOfLines");

                VbaMacro = VbaMacro || lines > 0;

                if (!ConversionType.HasFlag(ConversionType.Macros))
                {
                    continue;
                }

                for (int line = 1; line <= lines; line++)
                {
                    string result;

                    if (_macroConverter.TryConvert(Get(module, "Lines", line, 1) as string, out result))
                    {
                        Call(module, "ReplaceLine", line, result);
                    }
                }
            }
        }

        private static object Get(object target, string name, params object[] args)
        {
            return target.GetType().InvokeMember(name, BindingFlags.GetProperty, null, target, args);
        }

        private static object Call(object target, string name, params object[] args)
        {
            return target.GetType().InvokeMember(name, BindingFlags.InvokeMethod, null, target, args);
        }

        #endregion

        private void Report(int percentage, string message)
        {
            if (ReportProgress != null)
            {
                ReportProgress(percentage, message);
            }
        }
    }
}
