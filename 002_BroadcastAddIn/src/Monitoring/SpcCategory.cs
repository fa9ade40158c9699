namespace Broadcast.AddIn.Monitoring
{
    /// <summary>
    /// Text that marks a protocol client error as coming from COM.
    /// </summary>
    public static class SpcCategory
    {
        public const string HRESULT = "HRESULT";
    }
}
