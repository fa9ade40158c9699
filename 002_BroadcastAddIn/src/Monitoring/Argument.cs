namespace Broadcast.AddIn.Monitoring
{
    /// <summary>
    /// Command-line arguments for the BcServer protocol client.
    /// </summary>
    public static class Argument
    {
        /// <summary>
        /// {0} is the port named by the worksheet call.
        /// </summary>
        public const string BcServerPath = "/port {0}";
    }
}
