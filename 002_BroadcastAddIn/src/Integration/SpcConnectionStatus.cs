/*
 * Orders connection states by value: initialization stages climb from Disconnected to Connected,
 * with disconnecting below and disposing above.
 */
namespace Broadcast.AddIn.Integration
{
    public enum SpcConnectionStatus
    {
        SpcDisconnecting = -1,

        Disconnected = 0,
        SpcCreated = 1,
        SpcInitialized = 2,
        PermissionInitialized = 3,  
        QuoteInitialized = 4,  
        RtdInitialized = 5,

        Connected = 6,
        Disposing = 7,
    }
}
