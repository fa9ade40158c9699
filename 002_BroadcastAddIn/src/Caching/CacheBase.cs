namespace Broadcast.AddIn.Caching
{
    /// <summary>
    /// Base class for all caching providers
    /// </summary>
    public abstract class CacheBase
    {

        /// <summary>
        /// Full file path
        /// </summary>
        internal string _filePath;

        /// <summary>
        /// Session that will be injected into file name
        /// </summary>
        internal string _session;

        /// <summary>
        /// Indicates that the provider has been disposed
        /// </summary>
        internal bool _isDisposed;

        /// <summary>
        /// Saved data
        /// </summary>
        public abstract object this[string key] { get; set; }

        /// <summary>
        /// Gets key cast into an object
        /// </summary>
        /// <param name="key">Key to retrieve</param>
        public abstract T Get<T>(string key)
            where T : class;

        /// <summary>
        /// Gets key if it exists using TryGetValue pattern
        /// </summary>
        /// <param name="key">Key to retrieve</param>
        /// <param name="value">Value of key</param>
        /// <returns>True if found</returns>
        public abstract bool TryGetValue<T>(string key, out T value)
            where T : class;

        /// <summary>
        /// Creates or updates a key
        /// </summary>
        /// <param name="key">Key to add or update</param>
        /// <param name="value">Value of key</param>
        public abstract void AddOrUpdate(string key, object value);

        /// <summary>
        /// Determines if the key exists in dictionary
        /// </summary>
        /// <param name="key">Key to look for</param>
        public abstract bool Exists(string key);

        /// <summary>
        /// Deletes a value
        /// </summary>
        /// <param name="key">Key to remove</param>
        public abstract void Remove(string key);

        /// <summary>
        /// Clears internal dictionary
        /// </summary>
        public abstract void Clear();

    }

}
