namespace Broadcast.AddIn.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Broadcast.AddIn.Entities;

    /// <summary>
    /// Provides a System.Type to link custom user values to.
    /// 
    /// <para id="define_supported_members">
    /// The following members are exposed as supported:
    /// </para>
    /// 
    /// <list type="table">
    /// <listheader>
    ///    <term>Name</term>
    /// </listheader>
    /// <item>
    ///    <term>&lt;customName&gt;</term>
    /// </item>
    /// </list>
    /// </summary>

    public abstract class DynamicProperty
    {
        /// <summary>
        /// Access the properties within the class with a dictionary indexer.
        /// </summary>
        public IComparable this[string name]
        {
            // An empty name or an unknown name reads as null instead of throwing. Values set
            // through the indexer are stored as given, without conversion to a type.
            get { return name == string.Empty ? null : this.Properties.ContainsKey(name.ToUpper()) ? this.Properties[name.ToUpper()] : null; }
            set { if (name != string.Empty)this.Properties[name.ToUpper()] = value; }
        }
        /// <summary>
        /// Adds a custom property to the object.
        /// </summary>
        /// <param name="name">The name of the property to look up </param>
        /// <param name="value">The value to coerce to type</param>
        /// <param name="type">The type used to coerce against the value provided</param>
        public void Add(string name, IComparable value, Type type)
        {
            // A null or empty name, a null value or a null type leaves the collection unchanged.
            if (string.IsNullOrEmpty(name))
                return;
            else if (value == null)
                return;
            else if (type == null)
                return;

            // Keys are stored upper-cased so names match without regard to case; adding an
            // existing name replaces its value.
            this.Properties[name.ToUpper()] = this.TryChangeType(value,type);
        }
        /// <summary>
        /// Tests to see if dynamic property contains the specified name
        /// </summary>
        /// <param name="propertyName">The property to look up for existence</param>
        /// <returns>TRUE if the property is found, FALSE otherwise</returns>
        public bool ContainsProperty(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                return false;

            // Upper-cases the name to match how Add and the indexer store keys.
            return this.Properties.ContainsKey(propertyName.ToUpper());
        }
        #region Class Implementation

        /// <summary>
        /// Provides a generic access to the properties collection
        /// </summary>
        public Dictionary<string, IComparable> Properties = new Dictionary<string, IComparable>();
        /// <summary>
        /// Returns the default value of the specified type.
        /// </summary>
        /// <typeparam name="T">The type whose default value is returned</typeparam>
        private T GetDefaultGeneric<T>() { return default(T); }
        /// <summary>
        /// Attempts to convert the value into the specified type, falling back to the type's default value.
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <param name="type">The destination type</param>
        /// <returns>The converted value, or the default value of the type</returns>
        private IComparable TryChangeType(IComparable value,Type type)
        {
            object returnValue = null;

            try
            {
                // Convert.ChangeType throws when the value cannot become the type, and the catch
                // turns any such failure into the type's default. A result that is not IComparable
                // becomes null through the cast.
                returnValue = Convert.ChangeType(value, type) as IComparable;
            }
            catch
            {
                // Only reached after a failed conversion, so a stored default may mean the input
                // could not be converted.
                returnValue = this.GetDefault(type);
            }

            return returnValue as IComparable;
        }
        /// <summary>
        /// Retrieve default value
        /// </summary>
        /// <param name="type">The type whose default value is returned</param>
        /// <returns>The default value of the type</returns>
        private IComparable GetDefault(Type type)
        {
            // Builds default(T) for a runtime type by closing GetDefaultGeneric over it: value
            // types give their zero value and reference types give null. The name and binding
            // flags must match that private instance method, or GetMethod returns null.
            var returnValue = typeof(DynamicProperty)
                                  .GetMethod("GetDefaultGeneric", BindingFlags.Instance | BindingFlags.NonPublic)
                                  .MakeGenericMethod(
                                     new[] { type }
                                   )
                                  .Invoke(this, null) as IComparable;
            return returnValue;
        }
        #endregion
    }
}
