using Broadcast.IntelliSense;

namespace Broadcast.AddIn.Rtd
{
    public partial class AERtdServer
    {
        /// <summary>
        /// Starts the IntelliSense server's tooltips. Called from AutoOpen, on Excel's main thread,
        /// which Register needs.
        /// </summary>
        public static void RegisterComFunction(IntelliSenseServer server)
        {
            server.Register();
        }

        /// <summary>
        /// Stops the IntelliSense server's tooltips and its automation thread.
        /// </summary>
        public static void RevokeComFunction(IntelliSenseServer server)
        {
            server.Dispose();
        }
    }
}
