/*
 * Rewrites cell formulas that contain an ae.rtd call with an ITEM argument into the form
 * rtd("ae.rtd", "", service, topic). TryConvert finds each such call with a case-insensitive regex
 * and takes its last argument. It gets a service and a topic either from a dotted literal or,
 * through TryGetValue, from the text of another cell. Any exception is caught and stored in a
 * field, and GetLastError returns it until the next TryConvert call.
 */
using System;
using System.Text.RegularExpressions;
using Broadcast.AddIn.Properties;

namespace Broadcast.AddIn.Converter
{
    public class RTDConverter : IFormulaConverter
    {
        private const string FORMULABASE = "rtd(\"ae.rtd\"";
        private const string ITEM = "ITEM";
        static RTDConverter()
        {
            // Group 2 is the first argument up to its last non-space character. Group 3 is the
            // literal ITEM. Group 4 is the last argument, either a quoted string or the shortest
            // text before the closing parenthesis. Spaces around the commas are allowed.
            RTDPattern = new Regex(@"(rtd)\((.*?\S) *[,] *(ITEM) *[,] *(\"".*?\""|.*?) *[)]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        #region IFormulaConverter Members
        public string FormulaBase
        {
            get { return Resources.R_ITEMFORMULA; }
        }

        public bool TryConvert(Microsoft.Office.Interop.Excel.Worksheet workSheet, object cell, out string value)
        {
            value = string.Empty;
            // This is cleared on every call, so GetLastError only reports a failure from the
            // latest conversion.
            _exception = null;
            if (cell == null)
                return false;

            try
            {
                value = cell.ToSafeString();
                if (!value.IsValid())
                    return false;
                // This check runs before the regex. The text must contain rtd("ae.rtd" in any
                // letter case, with no space after the opening parenthesis.
                if (value.IndexOf(FORMULABASE, StringComparison.OrdinalIgnoreCase) <= -1)
                    return false;


                MatchCollection matches = RTDPattern.Matches(value);
                string getValue = string.Empty;
                string dde_service = string.Empty;
                string dde_topic = string.Empty;
                var urlGroup = string.Empty;
                if (matches.Count <= 0)
                    return false;
                foreach (Match match in matches)
                {
                    getValue = match.Value;
                    urlGroup = match.Groups[4].Value;
                    if (!urlGroup.IsValid())
                    {
                        continue;
                    }

                    // Quotes are stripped and commas become dots, so "abc,def" and "abc.def" both
                    // split on the dot into a service and a topic.
                    urlGroup = urlGroup.Replace(@"""", string.Empty);
                    urlGroup = urlGroup.Replace(",", ".");

                    if (urlGroup.IndexOf('.') > -1)
                    {
                        // Only the first two parts are used, so with a.b.c the c part is dropped.
                        string[] tempSplit = urlGroup.Split('.');

                        // A part accepted as a cell address is kept bare, so the rewritten formula
                        // refers to that cell. Any other part is wrapped in exclamation marks.
                        if (XLApp.IsAddressCellValid(tempSplit[0]))
                        {
                            dde_service = tempSplit[0].Trim();
                        }
                        else
                        {
                            dde_service = "!" + tempSplit[0] + "!";
                        }

                        if (XLApp.IsAddressCellValid(tempSplit[1]))
                        {
                            dde_topic = tempSplit[1];
                        }
                        else
                        {
                            dde_topic = "!" + tempSplit[1] + "!";
                        }
                    }
                    else
                    {
                        // Without a dot, the argument must name a cell whose text holds the dotted
                        // pair. For example, a cell containing svc.top yields !svc! and !top!.
                        // Anything else leaves this call unchanged.
                        if (!XLApp.IsAddressCellValid(urlGroup)) { continue; }

                        string tempValue = string.Empty;

                        if (!this.TryGetValue(workSheet, urlGroup, out tempValue)) { continue; }

                        var split = tempValue.Split('.');

                        if (split.Length != 2) { continue; }

                        dde_service = "!" + split[0] + "!" + "";
                        dde_topic = "!" + split[1] + "!";
                    }

                    // String.Replace swaps every occurrence of the matched text, so repeated
                    // identical calls are all rewritten at once.
                    value = value.Replace(getValue,
                                          string.Format(@"rtd(""ae.rtd"", """", {0}, {1} )", dde_service as string,
                                                        dde_topic as string));
                }


            }
            catch (Exception ex)
            {
                // When this happens, value may already hold partly rewritten text.
                _exception = ex;
                return false;
            }

            // True is returned even when every match was skipped; value is then the unchanged cell
            // text.
            return true;
        }

        /// <summary>
        /// Array formulas are not converted; this always returns false.
        /// </summary>
        public bool TryConvertArray(Microsoft.Office.Interop.Excel.Range currentArray, string formulaArray)
        {
            formulaArray = string.Empty;
            return false;
        }

        public Exception GetLastError()
        {
            return _exception;
        }

        #endregion

        private Exception _exception;

        private bool TryGetValue(Microsoft.Office.Interop.Excel.Worksheet worksheet, string address, out string value)
        {
            value = string.Empty;
            if (!address.IsValid())
            {
                return false;
            }
            if (!XLApp.IsAddressCellValid(address))
            {
                return false;
            }

            object cellValue = null;
            // The Excel read runs inside XLApp.Try, and a false result from it counts as no value.
            Boolean success = XLApp.Try(() =>
                                            {
                                                Microsoft.Office.Interop.Excel.Range cell =
                                                    worksheet.Range[address];
                                                cellValue = cell.Value2;
                                            });

            if (!success)
                return false;
            // An empty cell gives false, so the caller skips that match.
            if (cellValue == null)
            {
                return false;
            }

            if (!cellValue.ToSafeString().IsValid())
            {
                return false;
            }
            else
            {
                value = cellValue.ToString();
                return true;
            }

        }

        private static Regex RTDPattern;
    }
}
