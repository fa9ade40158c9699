/*
 * Rewrites worksheet content that uses the "bc|*!" reference syntax into Excel formulas or field
 * rows. TryConvert works on one cell value: it replaces each regex match in the text with a
 * SYMBOL(name, "field") call. TryConvertArray rewrites the first row of a range in one of two
 * ways. If the text matches the pattern, its instrument block picks a field list from
 * BroadcastConverter. Otherwise a service call, bounded by a short wait, reports the instrument
 * type. Both methods store any caught exception in _exception, which GetLastError returns.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;

using Microsoft.Office.Interop.Excel;

using Broadcast.AddIn.Controls.Function;
using Broadcast.AddIn.Properties;
using Broadcast.AddIn.Rtd;

using _Excel = Microsoft.Office.Interop.Excel;

namespace Broadcast.AddIn.Converter
{
    /// <summary>
    /// Each instance keeps its own last-error state, so GetLastError reports only failures of that
    /// instance.
    /// </summary>
    public class DDEConverter: IFormulaConverter
    {
        #region Fields
        /// <summary>
        /// Checked case-insensitively as a cheap prefilter, so the regex only runs on text that
        /// contains the prefix.
        /// </summary>
        private const string FORMULABASE = "bc|*!";
        private const string SYMBOL = "SYMBOL";
        private const string FIELD = "FIELD";

        private const string INSTRUMENT_PATTERN = "INSTRUMENT_PATTERN";
        private const string INSTRUMENT_SERVICE = "INSTRUMENT_SERVICE";
        private const string INSTRUMENT_COMMAND = "INSTRUMENT_COMMAND";
        private const string INSTRUMENT_QUERY_FORMAT = "{0}";
        private const string STOCK_TYPE = "STOCK_TYPE";
        private const string MARKET_TYPE = "MARKET_TYPE";
        private const string TAX_TYPE = "TAX_TYPE";
        private const string SYMBOL_REFERENCE_FORMAT = "\"{0}\"";
        private const string FIELD_FORMULA_FORMAT = "{0}|{1}";

        /// <summary>
        /// Group 1 captures the six letters right after the prefix, which TryConvertArray uses as
        /// the instrument block. The regex is static and compiled, so all instances share it.
        /// </summary>
        private static Regex DDEPattern = new Regex("bc\\|\\*\\!([A-Z]{6})[0-9]+[^!;]*[^\\d\\w<>]*[\"0-9-;=MQYDOCZGAVFrez%|,.\\s]+(\\S)*", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// A later success does not reset this field, so GetLastError can return an exception from
        /// an earlier call.
        /// </summary>
        private Exception _exception;
        #endregion

        #region IFormulaConverter members
        public string FormulaBase
        {
            // Comes from the resources, not from the FORMULABASE constant.
            get { return Resources.DDEConverter_FormulaBase; }
        }

        /// <summary>
        /// Returns false without recording an error when the input is null, empty or lacks the
        /// prefix.
        /// </summary>
        public bool TryConvert(Worksheet workSheet, object cellValue, out string formulaResult)
        {
            bool result = true;
            string mr = string.Empty;
            formulaResult = string.Empty;

            if (cellValue == null)
                return false;

            try
            {
                // Non-string cell values such as numbers are compared by their ToString text.
                mr = cellValue.ToString();

                if (string.IsNullOrEmpty(mr))
                    return false;

                // Try to find DDE formula
                if (mr.IndexOf(FORMULABASE, StringComparison.OrdinalIgnoreCase) < 0)
                    return (false);

                MatchCollection matches = DDEPattern.Matches((String)mr) as MatchCollection;

                if (matches.Count <= 0)
                    return false;

                foreach (Match match in matches)
                {
                    string source = match.Value;
                    string name = match.Groups[SYMBOL].Value;
                    string value = match.Groups[FIELD].Value;

                    // generate
                    mr = mr.Replace(source, string.Format("SYMBOL({0}, \"{1}\")", name, value));
                }
                // On success the whole rewritten text is returned, including any text around the
                // matches.
                formulaResult = mr;
                result = true;
            }
            catch (Exception ex)
            {
                // On failure formulaResult stays empty, because it was initialised before the try
                // block.
                _exception = ex;
                result = false;
            }
            
            return result;
        }

        /// <summary>
        /// Returns true only after it has written a new first row back into the range.
        /// </summary>
        public bool TryConvertArray(Range currentArray, string formulaArray)
        {
            bool result = false;

            if (string.IsNullOrEmpty(formulaArray))
                return (false);

            if (currentArray == null)
                return (false);

            try
            {
                Match match = DDEPattern.Match(formulaArray);

                if (match.Success)
                {
                    // A multi-cell range gives a 1-based 2D array, while a single cell gives a
                    // scalar, so the cast yields null and the method returns false.
                    object[,] oldArray = currentArray.Value2 as Object[,];
                    if (oldArray == null)
                        return (false);

                    string instrumentBlock = match.Groups[1].Captures[0].ToString();

                    // Check if it is available in the list
                    Array fieldsArray = null;
                    // These comparisons ignore case, in line with the IgnoreCase regex.
                    if (string.Compare(instrumentBlock, "PHSTCK", StringComparison.OrdinalIgnoreCase) == 0)
                        fieldsArray = BroadcastConverter.StockFieldArray;
                    else if (string.Compare(instrumentBlock, "PHSIN", StringComparison.OrdinalIgnoreCase) == 0)
                        fieldsArray = BroadcastConverter.MarketFieldArray;
                    else if (string.Compare(instrumentBlock, "PHSTAX", StringComparison.OrdinalIgnoreCase) == 0)
                        fieldsArray = BroadcastConverter.TaxFieldArray;

                    // Otherwise not exists
                    if (fieldsArray == null)
                        return (false);

                    // Clear command line
                    currentArray.ClearContents();

                    // Loop for available fields (if available)
                    for (int c = 1; c <= oldArray.GetLength(1); c++)
                    {
                        // If greater than id drop and set to empty
                        if (c - 1 < fieldsArray.Length)
                            oldArray[1, c] = (fieldsArray as string[])[c - 1];
                        else
                            oldArray[1, c] = null;
                    }

                    // Only row 1 is rewritten, and other rows are written back as they were read.
                    // For example, 3 fields across 5 columns fill columns 1–3 and set columns 4–5
                    // to null.
                    currentArray.Value2 = oldArray;
                }
                else
                {
                    // This is the path for text that does not match the DDE pattern.
                    Match instrumentMatch = Regex.Match(formulaArray, INSTRUMENT_PATTERN, RegexOptions.IgnoreCase);

                    if (!instrumentMatch.Success)
                        return (false);

                    string symbol = instrumentMatch.Groups[SYMBOL].Value;
                    if (string.IsNullOrEmpty(symbol))
                        return (false);

                    symbol = symbol.Trim();

                    // Ask the service for the instrument type
                    string instrumentType = string.Empty;
                    // The response callback signals this event, which blocks this thread until an
                    // answer arrives or the wait ends.
                    ManualResetEvent resetEvent = new ManualResetEvent(false);
                    Service.SpcAsync.Request(INSTRUMENT_SERVICE, INSTRUMENT_COMMAND, string.Format(INSTRUMENT_QUERY_FORMAT, symbol),
                        new AESpcNET.TextResponseCallback(text =>
                        {
                            instrumentType = text;
                            resetEvent.Set();
                        }));
                    // If no answer comes within 500 ms, instrumentType stays empty and the method
                    // returns false, though a late callback can still set the captured variable.
                    resetEvent.WaitOne(500);

                    if (string.IsNullOrEmpty(instrumentType))
                        return (false);

                    Array typeFieldsArray = null;
                    // Unlike the instrument-block check above, these comparisons are ordinal and
                    // case-sensitive.
                    if (string.Equals(instrumentType, STOCK_TYPE))
                        typeFieldsArray = BroadcastConverter.StockFieldArray;
                    else if (string.Equals(instrumentType, MARKET_TYPE))
                        typeFieldsArray = BroadcastConverter.MarketFieldArray;
                    else if (string.Equals(instrumentType, TAX_TYPE))
                        typeFieldsArray = BroadcastConverter.TaxFieldArray;

                    string[] fieldNames = typeFieldsArray as string[];
                    if (fieldNames == null)
                        return (false);

                    object[,] newArray = currentArray.Value2 as Object[,];
                    if (newArray == null)
                        return (false);

                    // Clear command line
                    currentArray.ClearContents();

                    // Reference to the symbol cell
                    string address = string.Empty;
                    // With the absolute flags left missing, Excel returns an absolute reference
                    // such as "$A$1".
                    Range firstCell = currentArray.Cells[1, 1] as Range;
                    if (firstCell != null)
                        address = firstCell.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);

                    // Falls back to the quoted symbol, e.g. "ABC" becomes "\"ABC\"".
                    if (string.IsNullOrEmpty(address))
                        address = string.Format(SYMBOL_REFERENCE_FORMAT, symbol);

                    // First column holds the symbol, the others the field formulas
                    for (int c = 1; c <= newArray.GetLength(1); c++)
                    {
                        if (c - 1 < fieldNames.Length)
                        {
                            // Column 1 holds the symbol, so fieldNames[0] is never written. With
                            // address $A$1, column 2 gets "$A$1|" followed by fieldNames[1].
                            if (c - 1 == 0)
                                newArray[1, c] = symbol;
                            else
                                newArray[1, c] = string.Format(FIELD_FORMULA_FORMAT, address, fieldNames[c - 1]);
                        }
                        else
                            newArray[1, c] = null;
                    }

                    currentArray.Value2 = newArray;
                }

                // Both branches reach this point only after writing the array back.
                result = true;
            }
            catch (Exception ex)
            {
                _exception = ex;
                result = false;
            }

            // Done. Leave mapped
            return result;
        }

        /// <summary>
        /// Returns null if no exception has ever been caught.
        /// </summary>
        public Exception GetLastError()
        {
            return _exception;
        }
        #endregion
    }
}
