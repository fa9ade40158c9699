/*
 * Two enums with fixed numeric values: a link's connection states and the kinds of subscriber.
 */
namespace Broadcast.AddIn.Contributor
{
    public enum BcLinkConnectionStatus
    {
        Connected = 0,
        ConnectionWait = 1,
        Disconnected = 2,
        DisconnectionError = 3,
    }

    public enum SubscriberType
    {
        None = 0,
        OnFirstRequest = 1,
        OnNext = 2,
    }
}
