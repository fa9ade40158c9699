namespace Broadcast.AddIn.Integration
{
    /// <summary>
    /// Raised on every assignment of a protocol client's connection status.
    /// </summary>
    public delegate void SpcConnectionChangedHandler(SpcConnectionStatus status);
}
