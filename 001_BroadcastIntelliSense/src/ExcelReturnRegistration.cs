namespace Broadcast.IntelliSense
{
    using System.Collections.Generic;

    using ExcelDna.Integration;

    /// <summary>
    /// Describes the registration of the return value of a user defined function.
    /// </summary>
    public class ExcelReturnRegistration
    {
        /// <summary>
        /// Gets the custom attributes of the return value.
        /// </summary>
        /// <value>The custom attributes.</value>
        public List<object> CustomAttributes { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExcelReturnRegistration" /> class.
        /// </summary>
        public ExcelReturnRegistration()
        {
            // Starts empty rather than null, so callers can add attributes without a null check.
            this.CustomAttributes = new List<object>();
        }

        /// <summary>
        /// Initializes static members of the <see cref="ExcelReturnRegistration" /> class.
        /// </summary>
        static ExcelReturnRegistration()
        {
            // Installs the resource resolver before this type is first used, so both entry types
            // share the single registration guarded in ExcelArgumentExAttribute.
            ExcelArgumentExAttribute.RegisterResourceResolver();
        }
    }
}
