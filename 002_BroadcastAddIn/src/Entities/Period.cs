using System.Text.RegularExpressions;
using static Broadcast.AddIn.Converter.BroadcastToExcelConverter;

namespace Broadcast.AddIn.Entities
{
    /// <summary>
    /// A period that can be either one of:
    /// - An intraday interval in the format (A)##, where:
    ///     - (A) is a single character: n, d, w, m, q or y.
    ///           - (n) is used for minutes
    ///           - (d) is used for days
    ///           - (w) is used for weeks
    ///           - (m) is used for months
    ///           - (q) is used for quarters
    ///           - (y) is used for years
    ///     - ## is an integer
    /// - An EOD period such as "Daily", "Weekly"...
    /// A period is either a single character only or (single character + integer number)
    /// Single character = Periods: n, d, w, m, q, y
    /// </summary>
    public struct Period
    {
        #region Properties
        public int Interval { get; private set; }
        public string Prefix { get; private set; }
        public string Value { get; private set; }
        public bool IsIntraday => !IsEOD;
        /// <summary>
        /// Interval stays 0 unless the value matches the period pattern and its tail parses as an
        /// integer, so a bare letter such as "d" or any free text counts as end-of-day.
        /// </summary>
        public bool IsEOD => this.Interval == 0;

        /// <summary>
        /// The end-of-day period used when a formula names none: daily.
        /// </summary>
        public static Period Eod => new Period(HistoricalEntity.DefaultPeriod);
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// The copy goes through the string constructor, so Value is converted and parsed again
        /// rather than copied field by field.
        /// </summary>
        public Period(Period period) : this(period.Value)
        {
        }

        public Period(string value) : this()
        {
            // The value is run through DDEMacroConverter before anything else, so Value, Prefix
            // and the pattern match all see the converted text, not the caller's input.
            value = DDEMacroConverter(value);
            this.Prefix = this.Value = value;
            if (value.Match(PatternType.Period, RegexOptions.None))
            {
                // Prefix is only the first character when the pattern matches; otherwise it keeps
                // the whole value.
                this.Prefix = value[0].ToString();
                int interval = 0;
                // For "n15" this takes "15" and gives Interval 15; if parsing fails, Interval
                // stays 0 and the period reads as EOD.
                if (int.TryParse(value.Substring(1, value.Length - 1), out interval))
                    this.Interval = interval;
            }
        }
        #endregion

        #region Operators
        public static implicit operator Period(string value)
        {
            return new Period(value);
        }

        public override string ToString()
        {
            return this.Value;
        } 
        #endregion
    }
}
