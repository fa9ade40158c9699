/*
 * Loads the add-in's server configuration: command definitions, an intraday value and a limit
 * value. Load either reports right away or asks the service for the configuration text and
 * continues in LoadInternal. LoadInternal keeps the text from the Configuration element onward,
 * and ParseXml fills Commands, Intraday and Limit from it. When the text is blank, unusable or
 * fails to parse, the XML in the DefaultServerConfiguration resource is parsed instead. Only a
 * successful server load sets Initialized, so a later Load asks the server again after a fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Broadcast.AddIn.Business;
using Broadcast.AddIn.Properties;

namespace Broadcast.AddIn.Configuration
{
    [Serializable]
    [XmlRoot(Namespace = "AddIn.Server", ElementName = "Configuration")]
    public class ServerConfiguration : ConfigurationSection
    {
        public Dictionary<string, ServerCommand> Commands { get; private set; }
        public Intraday Intraday { get; private set; }
        public Limit Limit { get; private set; }
        public bool Initialized { get; private set; }

        /// <summary>
        /// Gives Limit and Intraday their parameterless defaults, so both stay set even if the
        /// parsed XML lacks their elements.
        /// </summary>
        public ServerConfiguration()
        {
            Limit = new Limit();
            Intraday = new Intraday();
            Commands = new Dictionary<string, ServerCommand>();
        }

        /// <summary>
        /// Once a server load has succeeded, or when no async service is available, this raises
        /// OnConfigurationLoaded at once without a request; otherwise LoadInternal runs as the
        /// callback of the request.
        /// </summary>
        public override void Load()
        {
            if (Initialized)
            {
                OnConfigurationLoaded();
                return;
            }
            if (Service.SpcAsync == null)
            {
                OnConfigurationLoaded();
                return;
            }
            Service.SpcAsync.Execute(Resources.ApiAction, Resources.ServerConfigurationApi, ContentHelper.ServerConfigurationName, LoadInternal);
        }

        private void LoadInternal(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
            {
                LoadDefaultConfiguration();
                return;
            }
            try
            {
                data = data.Trim();
                // This search is ordinal and matches the tag only without attributes, so a root
                // written with an xmlns attribute is not found and the defaults are used.
                var node = data.IndexOf("<Configuration>", StringComparison.Ordinal);
                if (node < 0)
                {
                    LoadDefaultConfiguration();
                    return;
                }
                // Cuts off any text before the tag; for "abc<Configuration>…" node is 3 and
                // parsing starts at index 3.
                if (string.IsNullOrWhiteSpace(data.Substring(node, data.Length - node)))
                {
                    LoadDefaultConfiguration();
                    return;
                }
                ParseXml(data.Substring(node, data.Length - node));
                // Hard-coded commands are used only when the server XML yields none; the resource
                // fallback does not use them.
                if (Commands.Count == 0) LoadDefaultCommands();
                Initialized = true;
                OnConfigurationLoaded();
            }
            catch (Exception ex)
            {
                Broadcast.AddIn.Log.Error(ex, false);
                LoadDefaultConfiguration();
                // Left false so the next Load asks the server again instead of keeping the
                // fallback values.
                Initialized = false;
            }
        }

        private void ParseXml(string xml)
        {
            // Only Commands is cleared here, so Intraday and Limit keep their earlier values
            // unless their elements appear again.
            Commands.Clear();
            var settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;

            XmlReader xmlReader = XmlReader.Create(new StringReader(xml), settings);
            while (xmlReader.Read())
            {
                var xmlNodeType = xmlReader.NodeType;
                String nodeName;
                if (xmlNodeType != XmlNodeType.Element || (nodeName = xmlReader.Name) == null)
                    continue;

                switch (nodeName)
                {
                    case "Command":
                        AddCommand(xmlReader);
                        break;

                    case "Intraday":
                        // Reads the deny attribute, passing 7 to ToInt32 as the fallback value.
                        Intraday = new Intraday(ToInt32(xmlReader.GetAttribute("deny"), 7));
                        break;

                    case "Limit":
                        // Reads the seed attribute, passing 50000 to ToInt32 as the fallback
                        // value.
                        Limit = new Limit(ToInt32(xmlReader.GetAttribute("seed"), 50000));
                        break;
                }
            }
        }

        private void LoadDefaultCommands()
        {
            Commands.Clear();
            var command = new ServerCommand("BBG", "BBG");
            command.AddParameter("USERNAME", "Bbg2");
            Utils.AddOrUpdate(Commands, command.Key, command);

            var command2 = new ServerCommand("BTH", "BTH");
            command2.AddParameter("USERNAME", "BUE");
            Utils.AddOrUpdate(Commands, command2.Key, command2);
        }

        private void LoadDefaultConfiguration()
        {
            try
            {
                string xml = Resources.DefaultServerConfiguration;

                if (string.IsNullOrWhiteSpace(xml))
                    return;

                xml = xml.Trim();
                ParseXml(xml);
            }
            catch (Exception ex)
            {
                Broadcast.AddIn.Log.Error(ex, false);
            }
            OnConfigurationLoaded();
        }

        /// <summary>
        /// A Command element needs non-blank type and code attributes; otherwise it is skipped
        /// along with its parameters.
        /// </summary>
        private void AddCommand(XmlReader xmlReader)
        {
            string type = xmlReader.GetAttribute("type");
            string code = xmlReader.GetAttribute("code");

            if (string.IsNullOrWhiteSpace(type) || string.IsNullOrWhiteSpace(code))
                return;
            var command = new ServerCommand(type.Trim(), code.Trim());
            XmlReader subtree = xmlReader.ReadSubtree();
            while (subtree.Read())
            {
                // Takes parameters only from Parameter nodes within the Command element's subtree.
                if (xmlReader.Name != "Parameter")
                    continue;
                String name = xmlReader.GetAttribute("Name");
                String value = xmlReader.GetAttribute("Value");
                if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(value))
                    continue;
                // Upper-cases names and values, and skips parameters with a blank Name or Value.
                command.AddParameter(name.ToUpper(), value.ToUpper());
            }
            Utils.AddOrUpdate(Commands, command.Key, command);
        }
    }
}
