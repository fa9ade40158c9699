using System.Threading.Tasks;
using AESpcNET;

namespace Broadcast.AddIn.Integration
{
    /// <summary>
    /// Answers a connection callback on a worker thread, so a subscriber that completes at once
    /// does not run the next one in the reconnect queue on its own stack.
    /// </summary>
    public static class ConnectionAsyncCallFactory
    {
        public static void Invoke(BoolResponseCallback callback, bool value)
        {
            Task.Factory.StartNew(() => callback(value));
        }
    }
}
