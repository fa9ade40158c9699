namespace Broadcast.AddIn.Configuration
{
    /// <summary>
    /// Request limit configuration.
    /// </summary>
    public class Limit
    {
        /// <summary>
        /// Maximum number of requests.
        /// </summary>
        public int Requests { get; private set; }

        public Limit()
        {
            Requests = Default.Requests;
        }

        /// <summary>
        /// Chains to the parameterless constructor, which first sets the default; the given value
        /// then replaces it without any range check, so zero or negative is kept.
        /// </summary>
        public Limit(int requests) : this()
        {
            Requests = requests;
        }

        internal void SetRequestsLimit(int limit)
        {
            Requests = limit;
        }

        /// <summary>
        /// Default limit values.
        /// </summary>
        public static class Default
        {
            /// <summary>
            /// Used whenever no limit is supplied.
            /// </summary>
            public const int Requests = 50000;
        }
    }
}
