/*
 * Rewrites Excel cells that use the stock-quote formula into another formula form, either for a
 * whole array range or for the text of one cell. TryConvertArray first tries a field-list pattern
 * and fills the range's first row with one of three field-name arrays from BroadcastConverter.
 * Otherwise it pulls out a symbol, asks Service.SpcAsync for its instrument type name, and writes
 * the symbol plus one formula per field. TryConvert replaces each match of the shared static
 * pattern with a formula built from a symbol part and a field part, falling back to ExtractCells
 * and TryGetValue for items in no recognised form. Both methods store caught exceptions in a
 * shared field that GetLastError returns.
 */
namespace Broadcast.AddIn.Converter
{
    using System;
    using System.Text.RegularExpressions;
    using System.Threading;
    using AESpcNET;
    using Microsoft.Office.Interop.Excel;

    /// <summary>
    /// AeStockQuote conversion class.
    /// </summary>
    public class StockQuoteConverter : IFormulaConverter
    {
        #region Constants and Fields

        /// <summary>
        /// AeStockQuote formula name.
        /// </summary>
        private const string FORMULABASE = "aestockquote";

        /// <summary>
        ///        Item replacement
        /// </summary>
        private const string ITEM = "ITEM";

        /// <summary>
        /// Built once in the static constructor and shared by all instances; only TryConvert uses
        /// it.
        /// </summary>
        private static Regex AeStockQuotePattern;
        /// <summary>
        /// The last array formula text TryConvertArray accepted for work. It is set before any
        /// pattern is tried, so a formula that then fails to convert still blocks an identical
        /// retry.
        /// </summary>
        protected string LastFormulaArray = string.Empty;
        /// <summary>
        /// The most recent exception caught by either conversion method; each new failure
        /// overwrites it, and nothing shown resets it.
        /// </summary>
        private Exception _exception;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Runs once before the type is first used, so every instance shares one case-insensitive,
        /// compiled pattern.
        /// </summary>
        static StockQuoteConverter()
        {
            AeStockQuotePattern = new Regex(Broadcast.AddIn.Entities.DynamicFilter.Ⴀ(2, null, 1663302905, 'æ'), RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the formula base, the formula to convert.
        /// </summary>
        public string FormulaBase
        {
            get
            {
                return global::Broadcast.AddIn.Properties.Resources.Ⴍ(3, 238072205, 11);
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Converts the array.
        /// </summary>
        /// <param name="currentArray">The current array.</param>
        /// <param name="formulaArray">The array formula.</param>
        /// <returns>
        /// Indicates whether a a formula can be converted or not.
        /// </returns>
        public bool TryConvertArray(Range currentArray, string formulaArray)
        {
            if (string.IsNullOrEmpty(formulaArray))
                return false;
            if (currentArray == null)
                return false;

            try
            {
                // An identical formula (ignoring case) to the previous call returns false; while
                // LastFormulaArray is empty nothing is blocked. Example: "=F(A1)" then "=f(a1)"
                // makes the second call return false.
                if (!string.IsNullOrEmpty(LastFormulaArray) && string.Compare(LastFormulaArray, formulaArray, StringComparison.OrdinalIgnoreCase) == 0)
                    return false;

                // Asuming that only one ROW OR COLUMN has been selected.
                LastFormulaArray = formulaArray;

                Match match = Regex.Match(formulaArray, EnumExtender.Ⴈ(null, 6, 1457447997, null), RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    // A multi-cell range gives a 1-based object[,] from Value2; a single cell
                    // gives a scalar, the cast yields null and the method returns false.
                    object[,] st2QArray = currentArray.Value2 as object[,];
                    if (st2QArray == null)
                        return false;

                    // The named group's text selects the field array, compared ignoring case
                    // against three names; any other name returns false.
                    string fieldName = match.Groups[Broadcast.AddIn.Controls.WizardUnConvertedCellsControl.Ⴈ('ñ', 5, null, 68542333)].Value;
                    string[] field = null;

                    if (string.Compare(fieldName, Broadcast.AddIn.Entities.DynamicFilter.Ⴀ(3, null, 1663302896, 'è'), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        field = BroadcastConverter.StockFieldArray;
                    }
                    else if (string.Compare(fieldName, EnumExtender.Ⴈ(null, 1, 1457448034, formulaArray), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        field = BroadcastConverter.MarketFieldArray;
                    }
                    else if (string.Compare(fieldName, Log.Ⴃ(8, 419348577, 9), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        field = BroadcastConverter.TaxFieldArray;
                    }
                    else
                    {
                        return false;
                    }

                    // Values were read into st2QArray before clearing, so rows below the first are
                    // written back unchanged.
                    currentArray.ClearContents();
                    // Only row 1 is rewritten: column i takes field[i-1], and columns past the
                    // array's end are emptied. Example: 5 columns and 3 field names give names in
                    // columns 1 to 3 and null in 4 and 5.
                    for (int i = 1; i <= st2QArray.GetLength(1); i++)
                    {
                        if (i - 1 < field.Length)
                            st2QArray[1, i] = field[i - 1];
                        else
                            st2QArray[1, i] = null;
                    }

                    currentArray.Value2 = st2QArray;
                    return true;
                }

                // Reached only when the field-list pattern did not match; this second pattern must
                // yield a non-empty symbol group.
                Match symbolMatch = Regex.Match(formulaArray, Log.Ⴃ(8, 419350457, 11), RegexOptions.IgnoreCase);
                if (!symbolMatch.Success)
                    return false;

                string symbol = symbolMatch.Groups[Broadcast.AddIn.Controls.BcLinkGridUtils.Ⴈ(536855462, 4, 8)].Value;
                if (string.IsNullOrEmpty(symbol))
                    return false;

                symbol = symbol.Trim();

                string instrumentTypeName = string.Empty;
                // The request answers through a callback on another path, so this event blocks the
                // calling thread until the callback has stored the type name.
                ManualResetEvent resetEvent = new ManualResetEvent(false);
                Service.SpcAsync.Request(
                    global::Broadcast.AddIn.Properties.Resources.Ⴍ(6, 238072893, 12),
                    Broadcast.AddIn.Controls.BcLinkGridUtils.Ⴈ(536856325, 7, 24),
                    string.Format(Broadcast.AddIn.Controls.WizardUnConvertedCellsControl.Ⴈ('÷', 4, null, 68542129), symbol),
                    new TextResponseCallback(text =>
                    {
                        instrumentTypeName = text;
                        resetEvent.Set();
                    }));

                // Waits at most 500 ms. The return value of WaitOne is ignored; if no text has
                // arrived, instrumentTypeName is still empty and the method returns false.
                resetEvent.WaitOne(500);
                if (string.IsNullOrEmpty(instrumentTypeName))
                    return false;

                string[] fields = null;
                // string.Equals here is ordinal and case-sensitive, unlike the case-insensitive
                // field-name checks in the first branch.
                if (string.Equals(instrumentTypeName, Broadcast.AddIn.Controls.WizardUnConvertedCellsControl.Ⴈ('^', 6, null, 68542137)))
                {
                    fields = BroadcastConverter.StockFieldArray;
                }
                else if (string.Equals(instrumentTypeName, Broadcast.AddIn.Business.ContentHelper.Ⴐ(1, 1226550707, 1L, 4)))
                {
                    fields = BroadcastConverter.MarketFieldArray;
                }
                else if (string.Equals(instrumentTypeName, Broadcast.AddIn.Integration.RandomSubscriber.Ⴍ(27, 7, 584518124, 2)))
                {
                    fields = BroadcastConverter.TaxFieldArray;
                }

                if (fields == null)
                    return false;

                object[,] values = currentArray.Value2 as object[,];
                if (values == null)
                    return false;

                currentArray.ClearContents();
                // The first cell's A1-style address is the reference each generated field formula
                // points at.
                Range firstCell = currentArray.Cells[1, 1] as Range;

                string symbolCell = string.Empty;
                if (firstCell != null)
                    symbolCell = firstCell.get_Address(Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing);

                // When no address could be read, a text built from the symbol itself is used as
                // the reference instead.
                if (string.IsNullOrEmpty(symbolCell))
                    symbolCell = string.Format(global::Broadcast.AddIn.Common.FormulaBuilder.Ⴅ(0, 1282404151, 10, typeof(Broadcast.AddIn.Entities.DynamicProperty)), symbol);

                // Column 1 gets the symbol text, and each later column i gets a formula joining
                // symbolCell with fields[i-1], so fields[0] is never written. Example: 4 columns
                // and 3 fields give symbol, formula with fields[1], formula with fields[2], then
                // null.
                for (int i = 1; i <= values.GetLength(1); i++)
                {
                    if (i - 1 < fields.Length)
                    {
                        if (i - 1 == 0)
                            values[1, i] = symbol;
                        else
                            values[1, i] = string.Format(Log.Ⴃ(8, 419348585, 31), symbolCell, fields[i - 1]);
                    }
                    else
                    {
                        values[1, i] = null;
                    }
                }

                currentArray.Value2 = values;
                return true;
            }
            catch (Exception ex)
            {
                // The error is kept for GetLastError; the caller sees only false.
                _exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Tries to converts an indivudal cell.
        /// </summary>
        /// <param name="workSheet">The work sheet.</param>
        /// <param name="cell">The cell.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        /// Indicates whether all matches could be converted.
        /// </returns>
        public bool TryConvert(Worksheet workSheet, object cell, out string value)
        {
            // Starts true and drops to false for any match that cannot be converted, while the
            // other matches are still replaced. value can therefore come back partly converted
            // with a false result.
            bool valueIsValid = true;
            value = string.Empty;
            if (cell == null)
                return false;

            try
            {
                value = cell.ToString();
                if (string.IsNullOrEmpty(value))
                    return false;

                // Cheap case-insensitive substring test; text without it returns false before any
                // regex work.
                if (value.IndexOf(Broadcast.AddIn.Integration.RandomSubscriber.Ⴍ(25, 2, 584518113, 6), StringComparison.OrdinalIgnoreCase) <= -1)
                {
                    return false;
                }

                // Text matching this pattern is removed before the shared pattern is run.
                value = Regex.Replace(value, EnumExtender.Ⴈ(null, 7, 1457447953, null), string.Empty, RegexOptions.IgnoreCase);

                MatchCollection matches = AeStockQuotePattern.Matches(value);
                string replaceValue = string.Empty;
                string symbolCell = string.Empty;
                string fieldCell = string.Empty;
                string item = string.Empty;

                if (matches.Count <= 0)
                    return false;

                foreach (Match iMatch in matches)
                {
                    // The whole match text is kept so it can be swapped out of value once symbol
                    // and field are known.
                    replaceValue = iMatch.Value;
                    item = iMatch.Groups[Broadcast.AddIn.Controls.BcLinkGridUtils.Ⴈ(536855049, 5, 10)].Value;

                    if (string.IsNullOrEmpty(item))
                    {
                        valueIsValid = false;
                        continue;
                    }

                    item = item.Replace(global::Broadcast.AddIn.Common.FormulaBuilder.Ⴅ(0, 1282403381, 13, typeof(Broadcast.AddIn.Configuration.Limit)), Broadcast.AddIn.Business.ContentHelper.Ⴐ(4, 1226549392, 13L, 1));

                    // An item holding both parentheses must split into exactly three parts; the
                    // first becomes the symbol and the third the field, and the middle part is
                    // dropped.
                    if (item.IndexOf('(') > -1 && item.IndexOf(')') > -1)
                    {
                        string[] parts = item.Split(new[] { Broadcast.AddIn.Controls.WizardUnConvertedCellsControl.Ⴈ('\u008E', 3, null, 68542089) }, StringSplitOptions.None);
                        if (parts == null || parts.Length != 3)
                        {
                            valueIsValid = false;
                            continue;
                        }

                        symbolCell = parts[0];
                        fieldCell = parts[2];
                    }
                    else
                    {
                        item = item.Replace(global::Broadcast.AddIn.Common.FormulaBuilder.Ⴅ(5, 1282403409, 19, typeof(Broadcast.AddIn.Controls.DataGridViewButtonDeleteColumn)), Broadcast.AddIn.Business.ContentHelper.Ⴐ(4, 1226549392, 6L, 1));

                        // Three forms are tried in order, each with its own separator. Only the
                        // first form that passes is used, and it must split into exactly two
                        // parts.
                        if (Broadcast.AddIn.Controls.WizardConverterProgressControl.Ⴀ<string, string>(item, Log.Ⴃ(4, 419350462, 25), 'Η', 'Χ'))
                        {
                            string[] parts = item.Split(new[] { Log.Ⴃ(3, 419350457, 17) }, StringSplitOptions.None);
                            // When the split does not give two parts, the match is skipped as not
                            // converted, as with an item that splits badly above.
                            if (parts != null && parts.Length == 2)
                            {
                                symbolCell = parts[0];
                                fieldCell = parts[1];
                            }
                            else
                            {
                                valueIsValid = false;
                                continue;
                            }
                        }
                        else if (Broadcast.AddIn.Controls.WizardConverterProgressControl.Ⴀ<string, string>(item, global::Broadcast.AddIn.Common.FormulaBuilder.Ⴅ(5, 1282403413, 26, typeof(Broadcast.AddIn.Controls.WizardConverter)), 'Ŭ', 'Ŝ'))
                        {
                            string[] parts = item.Split(new[] { global::Broadcast.AddIn.Common.FormulaBuilder.Ⴅ(2, 1282403410, 20, typeof(Broadcast.AddIn.Monitoring.ProtocolProvider)) }, StringSplitOptions.None);
                            if (parts != null && parts.Length == 2)
                            {
                                symbolCell = parts[0];
                                // This form prefixes a fixed string to the field part.
                                fieldCell = Broadcast.AddIn.Integration.RandomSubscriber.Ⴍ(12, 4, 584518114, 1) + parts[1];
                            }
                            else
                            {
                                valueIsValid = false;
                                continue;
                            }
                        }
                        else if (Broadcast.AddIn.Controls.WizardConverterProgressControl.Ⴀ<string, string>(item, Broadcast.AddIn.Integration.RandomSubscriber.Ⴍ(23, 4, 584518103, 0), 'K', '{'))
                        {
                            string[] parts = item.Split(new[] { Broadcast.AddIn.Integration.RandomSubscriber.Ⴍ(11, 30, 584518099, 4) }, StringSplitOptions.None);
                            if (parts != null && parts.Length == 2)
                            {
                                // This form appends a fixed string to the symbol part.
                                symbolCell = parts[0] + Broadcast.AddIn.Integration.RandomSubscriber.Ⴍ(5, 11, 584518112, 3);
                                fieldCell = parts[1];
                            }
                            else
                            {
                                valueIsValid = false;
                                continue;
                            }
                        }
                        else if (!ExtractCells(workSheet, item, out symbolCell, out fieldCell))
                        {
                            // None of the three forms applied, and ExtractCells could not resolve
                            // the item either.
                            valueIsValid = false;
                            continue;
                        }
                    }

                    // String.Replace swaps every occurrence of this match text, so a repeated
                    // identical match finds nothing left on later iterations.
                    value = value.Replace(replaceValue, string.Format(Broadcast.AddIn.Business.ContributorBaseBusiness.Ⴍ(null, 2119705042, 4), symbolCell, fieldCell));
                }
            }
            catch (Exception ex)
            {
                // Any exception makes the whole result false, and value keeps the replacements
                // made before it.
                _exception = ex;
                valueIsValid = false;
            }

            return valueIsValid;
        }

        /// <summary>
        /// Gets the last error.
        /// </summary>
        /// <returns>
        /// </returns>
        public Exception GetLastError()
        {
            // Null until a conversion method has caught an exception.
            return _exception;
        }

        #endregion
        #region Methods

        /// <summary>
        /// With a dot, the text before the first dot is the symbol side and the text after it the
        /// field side; pieces that IsAddressCellValid accepts are joined, and anything else is
        /// wrapped in fixed strings. Without a dot, item must be a valid address of a cell whose
        /// text holds exactly one dot.
        /// </summary>
        private bool ExtractCells(Worksheet workSheet, string item, out string symbol, out string field)
        {
            symbol = string.Empty;
            field = string.Empty;

            item = item.Replace(global::Broadcast.AddIn.Properties.Resources.Ⴍ(7, 238072250, 10), Broadcast.AddIn.Business.ContentHelper.Ⴐ(1, 1226549401, 14L, 8));
            if (item.IndexOf('.') > -1)
            {
                // Parts after the second are ignored: "X.Y.Z" takes its symbol from X and its
                // field from Y, and Z is dropped.
                string[] sSplitSymField = item.Split(new char[] { '.' });

                // Splitting on '&' drops empty pieces, so "A1&&B1" yields the two pieces "A1" and
                // "B1".
                string[] sSplitSym = sSplitSymField[0].Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                if (XLApp.IsAddressCellValid(sSplitSym))
                {
                    symbol = string.Join(EnumExtender.Ⴈ(null, 0, 1457448332, item), sSplitSym).Trim();
                }
                else
                {
                    // The whole symbol side, including any '&', is wrapped when its pieces are not
                    // addresses.
                    symbol = Broadcast.AddIn.Integration.RandomSubscriber.Ⴍ(23, 25, 584518114, 1) + sSplitSymField[0] + Broadcast.AddIn.Integration.RandomSubscriber.Ⴍ(31, 2, 584518117, 6);
                }

                string[] sSplitField = sSplitSymField[1].Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                if (XLApp.IsAddressCellValid(sSplitField))
                {
                    field = string.Join(EnumExtender.Ⴈ(null, 1, 1457448333, null), sSplitField).Trim();
                }
                else
                {
                    // Only the first '&' piece of the field side is wrapped, unlike the symbol
                    // side, which wraps the whole text.
                    field = Broadcast.AddIn.Integration.RandomSubscriber.Ⴍ(18, 30, 584518112, 3) + sSplitField[0] + Broadcast.AddIn.Integration.RandomSubscriber.Ⴍ(23, 28, 584518116, 7);
                }

                return true;
            }

            // In the branch without a dot, a non-address item cannot be resolved.
            if (!XLApp.IsAddressCellValid(item))
                return false;

            string value = string.Empty;
            if (!TryGetValue(workSheet, item, out value))
                return false;

            // The cell's text must split into exactly two parts. Example: "ABC.Last" gives symbol
            // part "ABC" and field part "Last", each wrapped in fixed strings.
            string[] symbolsSplit = value.Split(new char[] { '.' });

            if (symbolsSplit.Length != 2)
                return false;

            symbol = Broadcast.AddIn.Integration.RandomSubscriber.Ⴍ(1, 27, 584518118, 5) + symbolsSplit[0] + Broadcast.AddIn.Integration.RandomSubscriber.Ⴍ(25, 28, 584518112, 3);
            field = Broadcast.AddIn.Integration.RandomSubscriber.Ⴍ(24, 5, 584518119, 4) + symbolsSplit[1] + Broadcast.AddIn.Integration.RandomSubscriber.Ⴍ(22, 18, 584518118, 5);

            return true;
        }

        /// <summary>
        /// Reads one cell's text. It returns false for an empty or invalid address, a failed read,
        /// or a value that is null or has empty text.
        /// </summary>
        private bool TryGetValue(Worksheet worksheet, string address, out string value)
        {
            value = string.Empty;

            if (string.IsNullOrEmpty(address))
                return false;

            if (!XLApp.IsAddressCellValid(address))
            return false;

            object cellValue = null;

            // The read runs inside XLApp.Try, and its result decides whether cellValue is used at
            // all.
            bool isValid = XLApp.Try(() =>
            {
                cellValue = worksheet.get_Range(address, System.Type.Missing).get_Value(Microsoft.Office.Interop.Excel.XlRangeValueDataType.xlRangeValueDefault);
            });

            if (isValid )
                {
                if (cellValue != null)
                    {
                    if (string.IsNullOrEmpty(cellValue.ToString()))
                        return false;

                    value = cellValue.ToString();

                    return true;
                }
            }

            return false;
        }
            #endregion
    }
}
