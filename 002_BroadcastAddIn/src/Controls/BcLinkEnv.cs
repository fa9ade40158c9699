namespace Broadcast.AddIn.Controls
{
    public static class BcLinkEnv
    {
        /// <summary>
        /// Product name, the caption of the contributor link's message boxes.
        /// </summary>
        public const string AssemblyProduct = "Broadcast+";
    }
}
