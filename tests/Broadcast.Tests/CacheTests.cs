/*
 * Tests how cache providers made by CacheFactory.Create keep their entries per session name.
 * InSession registers a fresh session in the client configuration, marked as persisted or not, and
 * points the application-data folder at a new temporary root. Each test then opens providers one
 * after another on that session. When the session is persisted, a provider's Dispose writes a
 * "<session>.txt" file under that root, and the next Create reads it back. The tests also check
 * that an empty file and an unreadable file both give an empty cache.
 */
using System;
using System.IO;
using Broadcast.AddIn;
using Broadcast.AddIn.Caching;
using Xunit;

namespace Broadcast.Tests
{
    public class CacheTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SessionIsWrittenOnDisposeAndReadBackWhenPersisted(bool persist)
        {
            // With persist false, the entry written before Dispose must be gone for the second
            // provider on the same session.
            InSession(persist, (root, session) =>
            {
                CacheProvider first = CacheFactory.Create(session);
                first["A1"] = new CacheReference(3, 2);
                first.Dispose();

                CacheProvider second = CacheFactory.Create(session);
                Assert.Equal(persist, second.Exists("A1"));
                // The stored CacheReference(3, 2) comes back with RowCount 3, so the entry's
                // contents survive the round trip and not just its key.
                if (persist) Assert.Equal(3, second.Get<CacheReference>("A1").RowCount);
            });
        }

        [Fact]
        public void EmptiedSessionStaysEmptyAndAnEmptyFileGivesAnEmptyCache()
        {
            InSession(true, (root, session) =>
            {
                CacheProvider first = CacheFactory.Create(session);
                first["A1"] = new CacheReference(3, 2);
                first.Dispose();
                // The search is recursive because the cache picks its own folder below the root;
                // [0] needs the first Dispose to have written the file.
                string file = Directory.GetFiles(root, session + ".txt", SearchOption.AllDirectories)[0];
                CacheProvider second = CacheFactory.Create(session);
                // Clear followed by Dispose writes the emptied cache over the old file, so a third
                // provider must not find A1.
                second.Clear();
                second.Dispose();
                Assert.False(CacheFactory.Create(session).Exists("A1"));

                // A zero-length session file must load as an empty cache that still takes new
                // entries.
                File.WriteAllBytes(file, new byte[0]);
                CacheProvider third = CacheFactory.Create(session);
                third["A2"] = new CacheReference(1, 1);
                Assert.True(third.Exists("A2"));
            });
        }

        [Fact]
        public void UnreadableSessionFileGivesAnEmptyCacheAndIsRemoved()
        {
            InSession(true, (root, session) =>
            {
                CacheProvider first = CacheFactory.Create(session);
                first["A1"] = new CacheReference(3, 2);
                first.Dispose();
                string file = Directory.GetFiles(root, session + ".txt", SearchOption.AllDirectories)[0];
                // Text that does not parse as a cache replaces the saved entries.
                File.WriteAllText(file, "not a cache");

                CacheProvider second = CacheFactory.Create(session);
                Assert.False(second.Exists("A1"));
                // Create deletes the unreadable file as well as ignoring it, so the next Dispose
                // starts from a new file.
                Assert.False(File.Exists(file));
                second["A2"] = new CacheReference(1, 1);
                Assert.True(second.Exists("A2"));
            });
        }

        /// <summary>
        /// Runs with a cache session of the client configuration, the application-data folder (XDG_CONFIG_HOME under
        /// Mono) in a temporary folder, which is removed afterwards with the session.
        /// </summary>
        private static void InSession(bool persist, Action<string, string> test)
        {
            // Reading AddIn.Service loads the add-in on first use, which
            // Service.ClientConfiguration below needs.
            AddIn.Service.ToString();
            string root = Path.Combine(Path.GetTempPath(), "broadcast-cache-" + Guid.NewGuid().ToString("N"));
            string session = "Tests" + Guid.NewGuid().ToString("N");
            // The old value is kept so that finally can put it back for later tests.
            string appData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "appdata"));
            // This flag decides whether Dispose writes the session to disk.
            Service.ClientConfiguration.CacheSessions.AddOrUpdate(session, persist);
            try
            {
                test(root, session);
            }
            finally
            {
                // This runs even when an assertion fails, so the session and the environment
                // variable never leak into other tests.
                Service.ClientConfiguration.CacheSessions.Remove(session);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }
    }
}
