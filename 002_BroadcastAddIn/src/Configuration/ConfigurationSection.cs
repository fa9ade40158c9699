/*
 * Base class for configuration objects that save themselves as indented XML to a path fixed at
 * construction. Subclasses implement Load and can raise the loaded callback through
 * OnConfigurationLoaded. Save serializes the object's runtime type through a serializer cached per
 * type, after clearing a read-only flag on the file. TrySave wraps Save, logging any exception and
 * reporting it as false. The converter helpers turn raw strings into enums, integers, booleans,
 * times and upper-case text, falling back to defaults on empty or unparsable input.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Broadcast.AddIn.Controls;

namespace Broadcast.AddIn.Configuration
{
    public abstract class ConfigurationSection
    {

        #region Members

        private string filePath;
        private ConfigurationLoadedCallback configurationLoaded;
        // A serializer built from a type mapping is not cached by the framework; one per type is kept here.
        private static readonly ConcurrentDictionary<Type, XmlSerializer> serializers = new ConcurrentDictionary<Type, XmlSerializer>();
      

        #endregion

        #region Attrubites

        /// <summary>
        /// XmlIgnore keeps the path and the callback out of the XML that Save writes.
        /// </summary>
        [XmlIgnore]
        public string FilePath
        {
            get { return filePath; }
            private set { filePath = value; }
        }

        [XmlIgnore]
        public virtual ConfigurationLoadedCallback ConfigurationLoaded
       {
           get { return configurationLoaded; }
           set { configurationLoaded = value; }
       }

        #endregion

        #region Constructor

        public ConfigurationSection()
        {
            // An empty path makes Save do nothing and TrySave return false.
            FilePath = string.Empty;
        }

        public ConfigurationSection(string filePath)
        {
            FilePath = filePath;
        }

        #endregion

        #region Methods

        public abstract void Load();

        public bool TrySave()
        {
            // Without a path there is nowhere to write, so this returns false without logging.
            if (string.IsNullOrEmpty(FilePath))
                return false;

            bool result = true;

            try
            {
                // Save Configuration File
                this.Save();
            }
            catch (Exception ex)
            {
                result = false;
                Broadcast.AddIn.Log.Error(String.Format("Can't Save the Configuration File {0}", this.FilePath), ex, false);
            }
            return result;
        }

        public virtual void Save()
        {
            XmlSerializerNamespaces ns = null;
            XmlSerializer xmlSerializer = null;
            XmlWriterSettings xmlWriterSettings = null;

            if (string.IsNullOrEmpty(FilePath))
                return;

            // File.WriteAllText throws on a read-only file, so the flag is cleared first.
            if (File.Exists(FilePath))
                RemoveReadOnyFile();

            // A list holding only the empty qualified name stops the serializer from adding xsi
            // and xsd namespace declarations to the root element.
            ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            // The cache is keyed by runtime type, so each subclass serializes its own public
            // members. Under contention GetOrAdd may build a serializer twice, but only one is
            // stored.
            xmlSerializer = serializers.GetOrAdd(this.GetType(), type => new XmlSerializer(new XmlReflectionImporter("De==akQ`k0Q\u007f|vVYenwr(\u0086\u0081ym~,\u008c\u0080\u0080\u0085\u0014").ImportTypeMapping(type)));
            xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = true;
            // The XML is built in memory first, so the file is written only after serialization
            // has succeeded.
            using (StringWriter stringWriter = new StringWriter())
            using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, xmlWriterSettings))
            {
                xmlSerializer.Serialize(xmlWriter, this, ns);
                File.WriteAllText(FilePath, stringWriter.ToString());
            }
        }

        public T ToEnum<T>(string value, T defaultValue) where T : struct
        {
            T result = defaultValue;
            if (string.IsNullOrEmpty(value))
                return defaultValue;

            // Matching ignores case, so "red" parses to a member named Red.
            if (Enum.TryParse(value, true, out result))
                return result;

            return defaultValue;
        }

        public string ToUpper(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            // Tabs are removed before upper-casing, so "ab\tc" becomes "ABC".
            return value.Replace("\t", string.Empty).ToUpper();
        }

        public int ToInt32(string value, int defaultValue = 0)
        {
            int result = defaultValue;

            if (string.IsNullOrEmpty(value))
                return defaultValue;

            // A partly numeric value such as "12x" fails to parse and yields defaultValue.
            if (int.TryParse(value, out result))
                return result;

            return defaultValue;
        }

        public bool ToBoolean(string value, bool defaultValue = false)
        {
            bool result = defaultValue;

            if (string.IsNullOrEmpty(value))
                return defaultValue;

            // Only "true" or "false" in any letter case parse, so "1" yields defaultValue.
            if (bool.TryParse(value, out result))
                return result;

            return defaultValue;
        }

        public DateTime ToTime(string value)
        {
            // Empty input returns midnight on 1 January 2000. A null format provider makes the
            // parse use the current culture.
            DateTime result = new DateTime(2000, 1, 1, 0, 0, 0);

            if (string.IsNullOrEmpty(value))
                return result;

            DateTime.TryParseExact(value, Hour.TimeFormat, null, DateTimeStyles.None, out result);

            return result;
        }

        protected virtual void OnConfigurationLoaded()
        {
            // With no callback assigned, nothing happens.
            if (ConfigurationLoaded != null)
                ConfigurationLoaded();
        }

        private void RemoveReadOnyFile()
        {
            FileInfo fileInfoly = new FileInfo(FilePath);
            if (fileInfoly.IsReadOnly)
                fileInfoly.IsReadOnly = false;
        }

        #endregion
    }
}
