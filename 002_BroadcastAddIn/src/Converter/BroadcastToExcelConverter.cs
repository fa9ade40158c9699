using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Broadcast.AddIn.Converter
{
    /// <summary>
    /// Turns the period codes of Broadcast formulas (PERIODO=I15, D, S, M, T, A) into the period
    /// notation of Entities.Period: one letter n, d, w, m, q or y, followed by the interval for
    /// an intraday period.
    /// </summary>
    public static class BroadcastToExcelConverter
    {
        private static readonly Dictionary<char, string> PeriodLetters = new Dictionary<char, string>
        {
            { 'I', "n" },
            { 'D', "d" },
            { 'S', "w" },
            { 'M', "m" },
            { 'T', "q" },
            { 'A', "y" },
        };

        public static class PatternType
        {
            /// <summary>
            /// A period letter followed by an integer, such as "n15".
            /// </summary>
            public const string Period = @"^[ndwmqy]\d+$";
        }

        /// <summary>
        /// "I15" gives "n15" and "S" gives "w"; a code of another letter is kept as it was,
        /// trimmed. Null gives an empty string.
        /// </summary>
        public static string DDEMacroConverter(string value)
        {
            string letter;

            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            value = value.Trim();

            if (PeriodLetters.TryGetValue(char.ToUpperInvariant(value[0]), out letter))
            {
                return letter + value.Substring(1);
            }

            return value;
        }

        public static bool Match(this string value, string pattern, RegexOptions options)
        {
            return value != null && Regex.IsMatch(value, pattern, options);
        }
    }
}
