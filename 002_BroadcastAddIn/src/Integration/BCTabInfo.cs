using System.Windows.Forms;

namespace Broadcast.AddIn.Integration
{
    /// <summary>
    /// Provides functionality to identify tabs
    /// </summary>
    internal sealed class BCTabInfo
    {
        /// <summary>
        /// contains the wildcard for tab description
        /// </summary>
        public const string Description = "10045";

        /// <summary>
        /// contains the wildcard to identify tab by symbol
        /// </summary>
        public const string Symbol = "SYMBOL";

        /// <summary>
        /// Instances carry no state; the markers are compile-time constants, so callers read them
        /// through the type name.
        /// </summary>
        public BCTabInfo()
        {

        }

        /// <summary>
        /// Hidden call: which setting it stands for is not in the project, so it does nothing.
        /// </summary>
        internal static void Ⴐ<T>(T target, bool value, int key, int check)
        {
        }
    }
}
