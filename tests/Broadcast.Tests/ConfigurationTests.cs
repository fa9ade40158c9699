/*
 * These tests cover the add-in's configuration classes. ClientConfiguration is saved to an XML
 * file in a per-test temporary folder and then loaded back, and malformed files are checked for
 * falling back to error-level file logging. ServerConfiguration is loaded from config/server.xml
 * in AddIn.DataFolder, which LoadServer overwrites with a chosen reply and restores afterwards.
 * Because the server load reports completion through ConfigurationLoaded, LoadServer waits for
 * that callback before returning.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Broadcast.AddIn;
using Broadcast.AddIn.Configuration;
using Xunit;

namespace Broadcast.Tests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets a folder of its own. Dispose
    /// deletes that folder recursively, including any files the test wrote.
    /// </summary>
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so the folder name is unique per
        /// instance, for example broadcast-config-3f2a… under the temp path.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "broadcast-config-" + Guid.NewGuid().ToString("N"));

        public ConfigurationTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void SavedClientConfigurationIsReadBackUnderTheSameNames()
        {
            string path = Path.Combine(_folder, "client.xml");
            var saved = new ClientConfiguration(path);
            saved.Log.LogLevel = LogLevel.Warning;
            saved.Log.LogType = LogType.All;
            // The names are saved in mixed case and looked up below in lower case, so the test
            // also checks that lookup ignores case.
            saved.CacheSessions.AddOrUpdate("History", true);
            saved.CacheSessions.AddOrUpdate("Quotes", false);
            saved.Save();

            var loaded = new ClientConfiguration(path);
            loaded.Load();
            Assert.Equal(LogLevel.Warning, loaded.Log.LogLevel);
            Assert.Equal(LogType.All, loaded.Log.LogType);
            Assert.True(loaded.CacheSessions["history"].Persist);
            // Quotes was saved with Persist false, but it must still be read back as an entry.
            Assert.True(loaded.CacheSessions.Contains("quotes"));
        }

        [Fact]
        public void ClientElementsWithAClosingTagKeepTheirValues()
        {
            string path = Path.Combine(_folder, "client.xml");
            // Every element is written with an explicit closing tag instead of the self-closing
            // form that Save produces.
            File.WriteAllText(path, "<Configuration><Log LogLevel=\"Warning\" LogType=\"All\"></Log><CacheSessions>" +
                "<CacheSession Name=\"History\" Persist=\"true\"></CacheSession></CacheSessions></Configuration>");
            var loaded = new ClientConfiguration(path);
            loaded.Load();
            Assert.Equal(LogLevel.Warning, loaded.Log.LogLevel);
            Assert.Equal(LogType.All, loaded.Log.LogType);
            // Assert.Single both checks that exactly one session was read and returns it, so that
            // its Persist flag can be checked.
            Assert.True(Assert.Single(loaded.CacheSessions).Persist);
        }

        // A file that can't be read must not stop the add-in: error logging to a file, and the file is rewritten so.
        [Theory]
        [InlineData("\r\n   \r\n")]
        [InlineData("<Configuration><Log LogLevel=\"Info\" /><ToolTipFunction")]
        public void UnreadableClientFileFallsBackToErrorLoggingAndIsRewritten(string text)
        {
            string path = Path.Combine(_folder, "client.xml");
            File.WriteAllText(path, text);
            var configuration = new ClientConfiguration(path);
            // The test expects Load not to throw on either input (blank lines, or a document cut
            // off mid-tag) and to fall back to error logging to a file.
            configuration.Load();
            Assert.Equal(LogLevel.Error, configuration.Log.LogLevel);
            Assert.Equal(LogType.File, configuration.Log.LogType);
            Assert.NotNull(configuration.CacheSessions);
            var file = new XmlDocument();
            // The rewritten file must parse as XML. local-name() matches the Log element whether
            // or not it has a namespace.
            file.LoadXml(File.ReadAllText(path));
            Assert.Equal("Error", file.SelectSingleNode("//*[local-name()='Log']/@LogLevel").Value);
        }

        [Fact]
        public void ServerReplyGivesCommandsIntradayAndLimit()
        {
            // This reply exercises trimming and dropping. The prefix "OK" comes before the XML,
            // and " EVENTOS " must come back as EVENTOS. The command whose code is blank is
            // dropped, and so is the parameter whose Value is empty. The remaining parameter's
            // name and value come back in upper case.
            ServerConfiguration configuration = LoadServer("OK\n<Configuration>\n" +
                "  <Command type=\" EVENTOS \" code=\"EVT\"><Parameter Name=\"symbol\" Value=\"symbol\" /><Parameter Name=\"x\" Value=\"\" /></Command>\n" +
                "  <Command type=\"NOCODE\" code=\" \" />\n" +
                "  <Intraday deny=\"3\" />\n  <Limit seed=\"10\" />\n</Configuration>");
            Assert.True(configuration.Initialized);
            ServerCommand command = Assert.Single(configuration.Commands).Value;
            Assert.Equal("EVENTOS", command.Key);
            Assert.Equal("EVT", command.Id);
            // Each parameter is flattened to Key=Id, so "symbol"/"symbol" is expected as
            // "SYMBOL=SYMBOL".
            Assert.Equal(new[] { "SYMBOL=SYMBOL" }, command.Parameters.Select(p => p.Key + "=" + p.Id));
            Assert.Equal(3, configuration.Intraday.MaxDaysInterval);
            Assert.Equal(10, configuration.Limit.Requests);
        }

        /// <summary>
        /// A readable reply without commands stays initialized, keeps only BBG and BTH and takes
        /// deny=2. Text that isn't XML, or XML with an unclosed Command, gives uninitialized
        /// defaults: BBG, BTH, EVENTOS and 7 days.
        /// </summary>
        [Theory]
        [InlineData("<Configuration><Intraday deny=\"2\" /></Configuration>", true, "BBG,BTH", 2)]
        [InlineData("no configuration here", false, "BBG,BTH,EVENTOS", 7)]
        [InlineData("<Configuration><Command type=\"A\" code=\"B\"></Configuration>", false, "BBG,BTH,EVENTOS", 7)]
        public void ServerReplyWithoutCommandsOrUnreadableFallsBack(string reply, bool initialized, string commands, int deny)
        {
            ServerConfiguration configuration = LoadServer(reply);
            Assert.Equal(initialized, configuration.Initialized);
            // The keys are sorted before joining, so the comparison doesn't depend on dictionary
            // order.
            Assert.Equal(commands, string.Join(",", configuration.Commands.Keys.OrderBy(k => k)));
            Assert.Equal(deny, configuration.Intraday.MaxDaysInterval);
        }

        /// <summary>Loads a server configuration as the add-in does, with the quote server answering the reply given.</summary>
        private static ServerConfiguration LoadServer(string reply)
        {
            AddIn.Service.ToString();
            string path = Path.Combine(AddIn.DataFolder, "config", "server.xml");
            // The original contents are kept and written back in the finally block. Later tests
            // and the add-in then see the real server.xml even when an assertion here fails.
            string original = File.ReadAllText(path);
            try
            {
                File.WriteAllText(path, reply);
                var configuration = new ServerConfiguration();
                bool loaded = false;
                // The callback sets a captured flag, and WaitFor polls it, so a load that
                // completes later is still awaited.
                configuration.ConfigurationLoaded = () => loaded = true;
                configuration.Load();
                Assert.True(AddIn.WaitFor(() => loaded), "the server configuration was not loaded");
                // The configuration is returned once loading has completed; the finally block
                // restores the file after the return value has been taken.
                return configuration;
            }
            finally
            {
                File.WriteAllText(path, original);
            }
        }
    }
}
