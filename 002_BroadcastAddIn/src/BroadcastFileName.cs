namespace Broadcast.AddIn
{
    /// <summary>
    /// Parts of the quote client library's file name: "SimpleProtocolCl.dll", or
    /// "SimpleProtocolCl64.dll" in a 64-bit process.
    /// </summary>
    public static class BroadcastFileName
    {
        public const string SimpleProtocolCl = "SimpleProtocolCl";
        public const string X64Suffix = "64";
        public const string Extension = ".dll";
    }
}
