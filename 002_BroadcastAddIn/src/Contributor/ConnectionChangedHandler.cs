namespace Broadcast.AddIn.Contributor
{
    /// <summary>
    /// Raised with the corrected state each time the contribution connection is set.
    /// </summary>
    public delegate void ConnectionChangedHandler(BcLinkConnectionStatus status);
}
