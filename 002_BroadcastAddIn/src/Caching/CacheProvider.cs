using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

using Broadcast.AddIn.Configuration;


namespace Broadcast.AddIn.Caching
{
    /// <summary>
    /// CacheProvider uses ConcurrentDictionary to store data in memmory with the ability
    /// to persist (to disk) and load from disk if 'session' was specified in the configuration
    /// as a cache session name.
    /// 
    /// Cached data will be serialized to disk, if the data is not serializable in an easy fashion
    /// reduce into a simple form before attempying to save to disk.
    /// 
    /// All files are saved to 'exceladdin' folder under 
    /// 'Environment.SpecialFolder.ApplicationData' folder:
    /// 
    /// {0}exceladdin
    /// </summary>
    /// <remarks>
    /// 
    ///     http://msdn.microsoft.com/en-us/library/vstudio/dd287191(v=vs.100).aspx
    /// 
    /// </remarks>
    public class CacheProvider : CacheBase, IDisposable
    {

        #region Public Constants
        public const string DefaultSession = "Default";
        #endregion

        #region Private Constants
        /// <summary>
        /// Starts with a backslash because it is appended straight to the application data folder
        /// path, which has no trailing separator.
        /// </summary>
        private const string BroadcastPath = @"\TelvoBex\Broadcast\DataFiles\exceladdin";
        #endregion

        #region Private Fields
        private CacheState cache;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the session
        /// </summary>
        public string Session
        {
            get
            {
                return _session;
            }
        }

        /// <summary>
        /// Gets whethere to save to disk
        /// </summary>
        public bool Persist
        {
            get
            {
                return cache.Persist;
            }
        }

        /// <summary>
        /// Sets a key
        /// </summary>
        public override object this[string key]
        {
            get
            {
                // A missing key yields null instead of throwing; a null key throws from
                // ContainsKey.
                if (cache.Cache.ContainsKey(key))
                    return cache.Cache[key];
                return null;
            }
            set { AddOrUpdate(key, value); }
        }
        #endregion

        #region Ctor

        /// <summary>
        /// Defaults to non-persisting daicionary
        /// </summary>
        public CacheProvider()
            : this(session: null, persist: false)
        {

        }

        /// <summary>
        /// Persist determines session and whether to call InitialzePersistence()
        /// </summary>
        /// <param name="persist">Strategy to save data to disk</param>
        public CacheProvider(bool persist)
            : this(session: null, persist: persist)
        {

        }

        /// <summary>
        /// Persist determines whether to call InitialzePersistence()
        /// </summary>
        /// <param name="persist">Strategy to save data to disk</param>
        /// <param name="session">Gets the current session</param>
        public CacheProvider(string session, bool persist)
        {

            cache = new CacheState();

            _filePath = String.Empty;
            // With a null or blank session GetFilePath returns an empty path, so the parameterless
            // and persist-only constructors never read or write disk, even with persist true.
            _session = session;

            var canPersist = persist;

            cache.Persist = canPersist;

            var dict = new ConcurrentDictionary<string, object>();

            cache.Cache = (dict as ConcurrentDictionary<string, object>);

            // Must run last: it reads cache.Persist and may replace cache.Cache with the
            // dictionary loaded from disk.
            InitializePersistence();

        }
        #endregion

        #region Public Methods
        public override T Get<T>(string key)
        {

            var result = default(T);

            try
            {
                // A stored value of another type gives null rather than an exception; if reading
                // does throw, the key is dropped.
                result = this[key] as T;
            }
            catch
            {
                result = default(T);
                Remove(key);
            }

            return result;

        }

        /// <summary>
        /// Gets key if it exists using TryGetValue pattern
        /// </summary>
        /// <param name="key">Key to retrieve</param>
        /// <param name="value">Value of key</param>
        /// <returns>True if found</returns>
        public override bool TryGetValue<T>(string key, out T value)
        {

            value = default(T);

            if (string.IsNullOrWhiteSpace(key))
                return false;

            if (!cache.Cache.ContainsKey(key))
                return false;

            try
            {

                // Returns true whenever the key exists, even if the stored value is not a T; value
                // is then null.
                value = this[key] as T;

            }
            catch
            {

                value = default(T);

                // A value that fails to read is removed so later lookups do not hit it again.
                Remove(key);

                return false;

            }

            return true;

        }

        /// <summary>
        /// Creates or updates a key
        /// </summary>
        /// <param name="key">Key to add or update</param>
        /// <param name="value">Value of key</param>
        public override void AddOrUpdate(string key, object value)
        {

            // A null key throws ArgumentNullException here.
            if (cache.Cache.ContainsKey(key))
            {
                cache.Cache[key] = value;
                return;
            }

            cache.Cache.TryAdd(key, value);

        }

        /// <summary>
        /// Determines if the key exists in dictionary
        /// </summary>
        /// <param name="key">Key to look for</param>
        public override bool Exists(string key)
        {
            return cache.Cache.ContainsKey(key);
        }

        /// <summary>
        /// Deletes a value
        /// </summary>
        /// <param name="key">Key to remove</param>
        public override void Remove(string key)
        {

            // Blank keys are ignored instead of throwing.
            if (string.IsNullOrWhiteSpace(key))
                return;

            if (!cache.Cache.ContainsKey(key))
                return;

            object value;

            cache.Cache.TryRemove(key, out value);

        }

        /// <summary>
        /// Clears internal dictionary
        /// </summary>
        public override void Clear()
        {
            cache.Cache.Clear();
        }

        #endregion

        #region IDisposable Implements
        public void             Dispose()
        {

            // Only the first Dispose saves; later calls leave the file untouched.
            if (_isDisposed)
                return;

            _isDisposed = true;

            // This is the only place data is written to disk, so changes from a provider that is
            // never disposed are lost.
            FinalizePersistence();

        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Initalizes serializer to persst data to disk, if configured
        /// </summary>
        private void InitializePersistence()
        {

            if (!cache.Persist)
                return;

            var filePath = GetFilePath();

            // An empty path means there is no session or no application data folder, and the cache
            // stays memory-only.
            if (filePath == String.Empty)
                return;

            // No file yet means nothing was saved before, so the cache starts empty.
            if (!File.Exists(filePath))
                return;

            TryLoadState(filePath, out cache.Cache);

        }

        /// <summary>
        /// Persist data to disk, if configured
        /// </summary>
        private void FinalizePersistence()
        {

            if (!cache.Persist)
                return;

            var filePath = GetFilePath();

            if (filePath == String.Empty)
                return;

            if (cache.Cache == null)
                return;

            // An emptied cache removes the old file, so its entries do not come back next session.
            if (cache.Cache.Count <= 0)
            {
                TryDelete(filePath);
                return;
            }

            TrySaveState(filePath);

        }

        /// <summary>
        /// Loads data from file
        /// </summary>
        /// <param name="filePath">Full path to file to load</param>
        private bool TryLoadState(string filePath, out ConcurrentDictionary<string, object> deserialized)
        {

            bool isSuccess = true;

            // deserialized is the cache field itself, so an empty file leaves an empty cache, not null.
            deserialized = new ConcurrentDictionary<string, object>();

            try
            {

                using (var ms = new MemoryStream(File.ReadAllBytes(filePath)))
                {

                    if (ms.Length > 0)
                    {
                        // Simple assembly format lets a saved file load even when the assembly
                        // version of its types has changed.
                        IRemotingFormatter formatter = new BinaryFormatter();
                        (formatter as BinaryFormatter).AssemblyFormat = FormatterAssemblyStyle.Simple;
                        cache.Cache = formatter.Deserialize(ms) as ConcurrentDictionary<string, object>;
                    }

                }

            }
            catch
            {
                // A file that cannot be read or deserialized is deleted and the cache starts
                // empty, so one bad file does not break every later start.
                isSuccess = false;
                deserialized = new ConcurrentDictionary<string, object>();
                if (File.Exists(filePath))
                    TryDelete(filePath);
            }

            return isSuccess;

        }

        /// <summary>
        /// Saves data to file
        /// </summary>
        /// <param name="filePath">Full path to file to save</param>
        private bool TrySaveState(string filePath)
        {

            var isSuccess = true;

            if (cache.Cache == null)
                return false;

            try
            {

                using (var ms = new MemoryStream())
                {
                    IRemotingFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(ms, cache.Cache);
                    // Serializing into memory first means a serialization failure never touches
                    // the file, and the previous file survives.
                    File.WriteAllBytes(filePath, ms.ToArray());
                }

            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown, so Dispose completes even when saving
                // fails.
                Log.Error(ex, false);
                isSuccess = false;
            }

            return isSuccess;

        }

        /// <summary>
        /// Deletes a file
        /// </summary>
        /// <param name="filePath">File path and name to delete</param>
        private void TryDelete(string filePath)
        {
            try
            {
                // Delete errors are swallowed; callers treat removal as best effort.
                File.Delete(filePath);
            }
            catch { }
        }

        /// <summary>
        /// Creates full file path
        /// </summary>
        private string GetFilePath()
        {

            // The path is computed once and reused for both load and save.
            if (!string.IsNullOrWhiteSpace(_filePath))
                return _filePath;

            // DoNotVerify returns the path even when the folder does not exist yet.
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);

            if (string.IsNullOrWhiteSpace(folder))
                return string.Empty;

            if (string.IsNullOrWhiteSpace(Session))
                return string.Empty;

            // Example: session "Default" gives "<ApplicationData>\...\exceladdin\Default.txt".
            var fileName = string.Format("{0}.txt", Session);

            folder = string.Format(@"{0}{1}", folder, BroadcastPath);

            // The folder is created on first use, so the later write does not fail on a missing
            // directory.
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            _filePath = Path.Combine(folder, fileName);

            return _filePath;

        }
        #endregion

        #region Private Classes
        /// <summary>
        /// Holds the in-memory data and whether it is saved to disk
        /// </summary>
        private class CacheState
        {
            public bool Persist;

            public ConcurrentDictionary<string, object> Cache;
        }
        #endregion

    }
}
