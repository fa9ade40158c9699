namespace Broadcast.IntelliSense
{
    using System;

    using ExcelDna.Integration;

    /// <summary>
    /// Attribute to decorate the parameters of a user defined function defined in a .NET add-in that gets exposed within Excel.
    /// </summary>
    public class ExcelArgumentExAttribute : ExcelArgumentAttribute
    {
        /// <summary>
        /// Flags whether the resource resolver has been registered
        /// </summary>
        static bool loadingReference;

        /// <summary>
        /// Gets or sets the long description
        /// </summary>
        public string LongDescription { get; set; }

        /// <summary>
        /// Initializes static members of the <see cref="ExcelArgumentExAttribute" /> class.
        /// </summary>
        static ExcelArgumentExAttribute()
        {
            // Runs at most once per type load; the flag below still guards against a second
            // subscription from ExcelReturnRegistration.
            RegisterResourceResolver();
        }

        /// <summary>
        /// Registers the resource resolve handler for the current application domain once.
        /// </summary>
        internal static void RegisterResourceResolver()
        {
            // Fast path skips the lock once the handler is installed.
            if (loadingReference)
            {
                return;
            }

            lock (typeof(ExcelArgumentExAttribute))
            {
                // Checked again inside the lock because another thread may have registered between
                // the first check and acquiring the lock.
                if (!loadingReference)
                {
                    // Set before subscribing, so a repeat call never adds the handler twice.
                    loadingReference = true;
                    AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(ExcelUtils.OnResourceResolve);
                }
            }
        }
    }
}
