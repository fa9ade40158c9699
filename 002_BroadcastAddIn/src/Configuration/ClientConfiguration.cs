using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using Broadcast.AddIn.Business;
using Broadcast.AddIn.Caching;
using Broadcast.AddIn.Converter;
using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Integration;

namespace Broadcast.AddIn.Configuration
{
    /// <summary>
    /// Entry point for Client configuration
    /// </summary>
    [Serializable]
    [XmlRoot("Configuration", Namespace = "AddIn.Client")]
    public class ClientConfiguration : ConfigurationSection
    {
        private static string FileName = IoHelper.FileNameWithoutExtension;
        private static string FolderName = "AddIn";

        /// <summary>
        /// BCServer Web Api Configuration
        /// </summary>
        public BcServerFunction BcServer { get; set; }

        /// <summary>
        /// ToolTip Configuration
        /// </summary>
        public ToolTipFunction ToolTipFunction { get; set; }

        /// <summary>
        /// Log Configuration
        /// </summary>
        public Log Log { get; set; }  

        /// <summary>
        /// BC Server Cache Sessions
        /// </summary>
        public CacheSessionCollection CacheSessions { get; set; }

        /// <summary>
        /// Configuration constructor for a specific file path
        /// </summary>
        public ClientConfiguration(string filePath)
            : base(filePath)
        {
            this.Log = new Log();
            this.Log.LogLevel = LogLevel.Off;
            this.Log.LogType = LogType.Display;

            BcServer = new BcServerFunction();
            this.ToolTipFunction = new ToolTipFunction();
            CacheSessions = new CacheSessionCollection();
        }

        /// <summary>
        /// Configuration constructor 
        /// </summary>
        public ClientConfiguration()
            : base(GetFullFilePath())
        {
            this.Log = new Log();
            this.Log.LogLevel = LogLevel.Off;
            this.Log.LogType = LogType.Display;

            this.ToolTipFunction = new ToolTipFunction();
            BcServer = new BcServerFunction();
            CacheSessions = new CacheSessionCollection();
        }

        /// <summary>
        /// Retrieves the full path and file name
        /// </summary>
        public static string GetFullFilePath()
        {
            // DoNotVerify returns the path even when the folder does not exist yet, so it can be
            // created below instead of getting an empty string.
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            if (String.IsNullOrEmpty(folderPath))
            {
                // An empty path makes Load return at once, so the constructor defaults stay in
                // effect.
                return String.Empty;
            }

            folderPath = Path.Combine(folderPath, FolderName);
            if (!Directory.Exists(folderPath))
            {
                // The folder is created even when no file will be found, so a later save has
                // somewhere to write.
                Directory.CreateDirectory(folderPath);
            }

            var filePath = Path.Combine(folderPath, FileName + ".xml");
            var exists = File.Exists(filePath);
            Broadcast.AddIn.Log.Info("NewConfiguration::GetFullFilePath Value = {0}, Exists = {1}", filePath, exists);

            if (!exists)
            {
                // A missing file is reported as an empty path rather than the would-be path, so
                // Load skips reading and keeps the constructor defaults.
                return String.Empty;
            }

            return filePath;
        }

        /// <summary>
        /// Load configuration
        /// </summary>
        public override void Load()
        {
            // Without a file, the defaults set in the constructor stay: LogLevel Off and LogType
            // Display.
            if (String.IsNullOrEmpty(FilePath))
            {
                return;
            }

            if (!File.Exists(FilePath))
            {
                return;
            }

            try
            {
                var xml = ContentHelper.RemoveEmptyLines(FilePath);
                // A file with only blank lines is handled like a broken file: defaults are applied
                // and the file is rewritten.
                if (String.IsNullOrEmpty(xml))
                {
                    LoadDefaultConfiguration();
                    return;
                }

                var xmlReaderSettings = new XmlReaderSettings();
                xmlReaderSettings.IgnoreWhitespace = false;
                xmlReaderSettings.CheckCharacters = true;
                // DTDs are ignored, so a DOCTYPE in the file neither fails the load nor gets
                // processed.
                xmlReaderSettings.DtdProcessing = DtdProcessing.Ignore;
                xmlReaderSettings.CloseInput = true;
                xmlReaderSettings.IgnoreComments = true;

                using (StringReader stringReader = new StringReader(xml))
                {
                    using (XmlReader reader = XmlReader.Create(stringReader, xmlReaderSettings))
                    {
                        // Elements are matched by local name anywhere in the document, not by
                        // position, so nesting, order and the prefix Save writes do not matter.
                        // Only start tags are read; an end tag carries no attributes.
                        while (reader.Read())
                        {
                            if (reader.NodeType != XmlNodeType.Element)
                                continue;

                            if (reader.LocalName == "Log")
                            {
                                // Log.Configuration information
                                this.Log.LogLevel = this.ToEnum<LogLevel>(reader.GetAttribute("LogLevel"), LogLevel.Off);
                                // A missing or unparsable attribute falls back to the value given
                                // here, not to the current one.
                                this.Log.LogType = this.ToEnum<LogType>(reader.GetAttribute("LogType"), LogType.Display);

                            }
                            else if (reader.LocalName == "BcServer")
                            {
                                BcServer.Enabled = this.ToBoolean(reader.GetAttribute("Enabled"), false);
                                // -1 marks a LogLevel or Timeout that is absent or not a number.
                                BcServer.LogLevel = this.ToInt32(reader.GetAttribute("LogLevel"), -1);
                                BcServer.Timeout = this.ToInt32(reader.GetAttribute("Timeout"), -1);
                            }
                            else if (reader.LocalName == "ToolTipFunction")
                            {
                                var enabled = reader.GetAttribute("Enabled");
                                // Tooltips are on unless the file turns them off, unlike
                                // BcServer, which is off by default.
                                this.ToolTipFunction.Enabled = this.ToBoolean(enabled, true);
                            }
                            else if (reader.LocalName == "CacheSession")
                            { 
                                // Each CacheSession element adds or updates one entry by its Name,
                                // so a repeated name does not add a second entry.
                                CacheSessions.AddOrUpdate(reader.GetAttribute("Name"),
                                                          this.ToBoolean(reader.GetAttribute("Persist"), false));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Broadcast.AddIn.Log.Error(String.Format("Configuration::Load - It was not possible to load the configuration file at {0}", 
                            FilePath), ex, false);
                // Errors are logged and swallowed, so a bad file only changes settings and never
                // stops the add-in from starting.
                LoadDefaultConfiguration(); // Not throwing exception as this will stop RtdServer from loading
            }
        }

        /// <summary>
        /// Loads default configuration values
        /// </summary>
        private void LoadDefaultConfiguration()
        {
            // These fallback values differ from the constructor defaults: a broken file turns on
            // error logging to a file.
            this.Log.LogLevel = LogLevel.Error;
            this.Log.LogType = LogType.File;

            // These sections are null while TrySave runs, so the save sees only the log settings.
            BcServer = null;
            ToolTipFunction = null;
            CacheSessions = null;

            TrySave(); // Refresh configuration file

            // The sections are recreated after the save so callers never get null from these
            // properties.
            BcServer = new BcServerFunction();
            this.ToolTipFunction = new ToolTipFunction();
            CacheSessions = new CacheSessionCollection();
        }
    }
}
