namespace Broadcast.AddIn
{
    public static class ConstantData
    {
        /// <summary>
        /// The RTD server of BCSERVER, whose topics are port, service, topic and item
        /// (Monitoring.BcpProviderServer).
        /// </summary>
        public const string kRtdProgId = "BcpProviderServer";
    }
}
