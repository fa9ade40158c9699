namespace Broadcast.AddIn
{
    /// <summary>
    /// Arguments of the RTD call behind a single-field BC. The topics are service, topic, symbol
    /// and field, the layout that BcpServer reads into its BcpSubscriber topics.
    /// </summary>
    public static class BroadcastKeyRtd
    {
        public const string ProgId = "BcpServer";
        /// <summary>
        /// The RTD server argument names a remote machine; it stays empty for a local server.
        /// </summary>
        public const string Quote = "";
        public const string ProtocolName = "BC";
        public const string SingleMode = "BCLNK";

        /// <summary>
        /// Placeholder values that the calculation macros return to their cells.
        /// </summary>
        public const string ArrayMode = "ARRAY";
        public const string ContributionMode = "CONTRIBUTION";
    }
}
