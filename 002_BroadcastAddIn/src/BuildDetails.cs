namespace Broadcast.AddIn
{
    /// <summary>
    /// Names that keep the framework's, the quote library's and the add-in's own modules out of
    /// the module list of the log.
    /// </summary>
    public static class BuildDetails
    {
        /// <summary>
        /// Company names of the modules.
        /// </summary>
        public const string NetFrameworkModuleName = "Microsoft Corporation";
        public const string BCObjectModuleName = "Fabrikam Media";
        /// <summary>
        /// File name of the add-in's modules.
        /// </summary>
        public const string BCAddInModuleName = "Broadcast.AddIn";

        /// <summary>
        /// Stands at the place of an obfuscator's module-initialization call in a static
        /// constructor; it has no work of its own.
        /// </summary>
        public static void InitializeCommonProperties()
        {
        }
    }
}
