/*
 * Converts single cell values or array formulas in a range, reporting success by bool and failures
 * through GetLastError.
 */
using System;
using Microsoft.Office.Interop.Excel;

namespace Broadcast.AddIn.Converter
{
    public interface IFormulaConverter
    {
        string FormulaBase { get; }

        bool TryConvert(Worksheet workSheet, Object cellValue, out string result);
        bool TryConvertArray(Range currentArray, String formulaArray);
        Exception GetLastError();
    }
}
