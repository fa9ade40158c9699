namespace Broadcast.AddIn.Configuration
{
    /// <summary>
    /// File names derived from the add-in itself.
    /// </summary>
    public static class IoHelper
    {
        /// <summary>
        /// The add-in's file name without its extension, e.g. "Broadcast.AddIn".
        /// </summary>
        public static string FileNameWithoutExtension
        {
            get { return typeof(IoHelper).Assembly.GetName().Name; }
        }
    }
}
