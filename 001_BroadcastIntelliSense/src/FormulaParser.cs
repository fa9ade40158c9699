using System;
using System.Collections.Generic;
using System.Globalization;

namespace Broadcast.IntelliSense
{
    /// <summary>
    /// Reads the text of a formula being typed, up to the caret.
    /// </summary>
    internal static class FormulaParser
    {
        /// <summary>
        /// Separates the arguments of a call; Excel's list separator (GET.WORKSPACE(37)) replaces
        /// the one of the current culture.
        /// </summary>
        public static string ListSeparator { get; set; } = CultureInfo.CurrentCulture.TextInfo.ListSeparator;

        /// <summary>
        /// Finds the innermost call still open in the formula prefix and the 0-based index of the
        /// argument being typed in it. Strings, quoted sheet names and array constants are skipped,
        /// closed calls are dropped. False when the text is no formula or no call is open; a name is
        /// empty for a bracket that is no call.
        /// </summary>
        public static bool TryGetFormulaInfo(string formulaPrefix, out string functionName, out int parameterIndex)
        {
            functionName = null;
            parameterIndex = -1;
            string formula = (formulaPrefix ?? string.Empty).TrimStart();
            if (!formula.StartsWith("="))
                return false;

            var calls = new Stack<KeyValuePair<string, int>>();
            for (int i = 1; i < formula.Length; i++)
            {
                char c = formula[i];
                if (c == '"' || c == '\'' || c == '{')
                {
                    // An escaped quote ("") ends one piece and starts the next, which comes to the same.
                    int end = formula.IndexOf(c == '{' ? '}' : c, i + 1);
                    i = end < 0 ? formula.Length : end;
                }
                else if (c == '(')
                {
                    int start = i;
                    while (start > 1 && (char.IsLetterOrDigit(formula[start - 1]) || formula[start - 1] == '_' || formula[start - 1] == '.'))
                        start--;
                    calls.Push(new KeyValuePair<string, int>(formula.Substring(start, i - start), 0));
                }
                else if (c == ')')
                {
                    if (calls.Count > 0)
                        calls.Pop();
                }
                else if (calls.Count > 0 && string.CompareOrdinal(formula, i, ListSeparator, 0, ListSeparator.Length) == 0)
                {
                    var call = calls.Pop();
                    calls.Push(new KeyValuePair<string, int>(call.Key, call.Value + 1));
                    i += ListSeparator.Length - 1;
                }
            }

            if (calls.Count == 0)
                return false;

            functionName = calls.Peek().Key;
            parameterIndex = calls.Peek().Value;
            return true;
        }
    }
}
