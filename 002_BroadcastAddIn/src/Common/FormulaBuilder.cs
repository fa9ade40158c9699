using System;
using System.Collections.Generic;

namespace Broadcast.AddIn.Common
{
    /// <summary>
    /// Builds the text of a worksheet formula for the function assistants, one argument at a time:
    /// ToString gives "=NAME(arg1,arg2,...)", in the English formula language that Range.Formula
    /// takes (XLApp.SetFormula). Text arguments are quoted, AppendEmpty keeps an empty slot, and
    /// Empty stands for no formula at all.
    /// </summary>
    public class FormulaBuilder
    {
        private const string ArgumentsPlaceholder = "<s>";
        private const string ArgumentSeparator = ",";
        private const string FieldSeparator = ";";
        private const string OptionFormat = "{0}={1}";

        private readonly string _functionName;
        private readonly List<string> _arguments = new List<string>();

        /// <summary>
        /// The name may come with a leading "=" and with "<s>" where the arguments go.
        /// </summary>
        public FormulaBuilder(string functionName)
        {
            _functionName = (functionName ?? string.Empty).Replace(ArgumentsPlaceholder, string.Empty).TrimStart('=');
        }

        public static FormulaBuilder Empty
        {
            get { return new FormulaBuilder(null); }
        }

        /// <summary>
        /// Appends the value as it stands, unquoted, such as an expression.
        /// </summary>
        public FormulaBuilder Append(string value)
        {
            _arguments.Add(value ?? string.Empty);
            return this;
        }

        public FormulaBuilder AppendEmpty()
        {
            return Append(string.Empty);
        }

        /// <summary>
        /// Appends the value as a quoted text argument, "PETR4".
        /// </summary>
        public FormulaBuilder AppendText(string value)
        {
            return Append(Quote(value));
        }

        /// <summary>
        /// Appends the values as one text argument, "ULT;MAX".
        /// </summary>
        public FormulaBuilder AppendText(IEnumerable<string> values)
        {
            return AppendText(string.Join(FieldSeparator, values));
        }

        /// <summary>
        /// Appends an option as one text argument, "PERIODO=I15".
        /// </summary>
        public FormulaBuilder AppendText(string key, object value)
        {
            return AppendText(string.Format(OptionFormat, key, value));
        }

        /// <summary>
        /// True once the builder has a function name and an argument.
        /// </summary>
        public bool HasValue()
        {
            return !string.IsNullOrEmpty(_functionName) && _arguments.Count > 0;
        }

        public override string ToString()
        {
            if (!HasValue())
            {
                return string.Empty;
            }

            return string.Concat("=", _functionName, "(", string.Join(ArgumentSeparator, _arguments), ")");
        }

        private static string Quote(string value)
        {
            return string.Concat("\"", (value ?? string.Empty).Replace("\"", "\"\""), "\"");
        }

        #region Hidden strings

        /// <summary>
        /// Hidden string (see DEVELOPERS.md): declared, not decoded.
        /// </summary>
        internal static string Ⴅ(int a, int b, int c, Type type)
        {
            return null;
        }

        /// <summary>
        /// Hidden string (see DEVELOPERS.md): declared, not decoded.
        /// </summary>
        internal static string Evaluate(string text, Type type)
        {
            return null;
        }

        #endregion
    }
}
