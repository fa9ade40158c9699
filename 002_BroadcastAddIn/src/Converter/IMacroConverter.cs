/*
 * Converts a formula string, returning false when conversion fails.
 */
using System;

namespace Broadcast.AddIn.Converter
{
    public interface IMacroConverter
    {
        string FormulaBase { get; }

        bool TryConvert(string formula, out string result);
    }
}
