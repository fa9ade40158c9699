namespace Broadcast.AddIn.Configuration
{
    /// <summary>
    /// Intraday history configuration.
    /// </summary>
    public class Intraday
    {
        /// <summary>
        /// Largest number of days an intraday history request may span.
        /// </summary>
        public int MaxDaysInterval { get; private set; }

        public Intraday()
        {
            MaxDaysInterval = Default.MaxDaysInterval;
        }

        /// <summary>
        /// The server's deny attribute replaces the default without any range check.
        /// </summary>
        public Intraday(int deny)
        {
            MaxDaysInterval = deny;
        }

        /// <summary>
        /// Default intraday values.
        /// </summary>
        public static class Default
        {
            /// <summary>
            /// Used whenever the server sends no deny attribute.
            /// </summary>
            public const int MaxDaysInterval = 7;

            /// <summary>
            /// Item layout of a symbol and field, the same one the multi-field quotes subscribe with.
            /// </summary>
            public static string bcplkgrid_smry_grid_template
            {
                get { return Properties.Resources.BcLinkFormat; }
            }

            /// <summary>
            /// Fills the template's placeholders with the values in order.
            /// </summary>
            public static string merge(string template, string[] values)
            {
                return string.Format(template, values);
            }
        }
    }
}
