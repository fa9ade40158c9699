/*
 * Holds the add-in's update interval, log clearing setting and list of field names, starting at
 * built-in minimums and later replaced from XML. Load sends an asynchronous request through
 * Service.SpcAsync, and the text reply reaches LoadInternal. LoadInternal trims the reply, cuts it
 * after the closing configuration tag and passes it to ParseXml. If the reply is empty, lacks that
 * tag or fails to parse, the default XML resource is parsed instead. LoadInternal calls
 * OnConfigurationLoaded on each of its return paths.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using AESpcNET;

using Broadcast.AddIn.Rtd;
using Broadcast.AddIn.Controls;

namespace Broadcast.AddIn.Configuration
{
    [Serializable]
    [XmlRoot(ElementName = "Configuration")]
    public class BcLinkServerConfiguration : ConfigurationSection
    {
        public static int MinimumUpdateFrequency = 500; //0.5s
        public static int MinimumClearLogFrequency = 7;
        /// <summary>
        /// The constructor splits this list into AvalaibleFields, and ParseXml reuses it when an
        /// AvailableFields element has no value.
        /// </summary>
        public static string MinimumAvailableFields = 
            "INSTRUMENT,DESCRIPTION_ENG,ISSUER,PRICE,IS_MAIN_INDEX,BBG_YELLOW_KEY,BGN_PER_ID,INDEX_REGION,RTD_INDEX,IS_OPEN,ASX_ID,ASX_GID,ASX_ISSUER,ASX_DERIVATIVE,IS_FUTURE,IS_OPTION,SECURITY_TYPE,SECURITY_SUBTYPE";


        private int updateFrequency;
        private List<string> availableFields;
        private int clearLogFrequency;

        public int UpdateFrequency
        {
            get { return updateFrequency; }
            private set { updateFrequency = value; }
        }

        public List<string> AvalaibleFields
        {
            get { return availableFields; }
            private set { availableFields = value; }
        }

        public int ClearLogFrequency
        {
            get { return clearLogFrequency; }
            private set { clearLogFrequency = value; }
        }

        /// <summary>
        /// Starting at the static minimums gives readers usable values before any reply arrives.
        /// </summary>
        public BcLinkServerConfiguration()
        {
            UpdateFrequency = MinimumUpdateFrequency;
            ClearLogFrequency = MinimumClearLogFrequency;

            AvalaibleFields = new List<String>();
            AvalaibleFields.AddRange(MinimumAvailableFields.Split(new char [] { ','}));
        }

        public override void Load()
        {
            // When SpcAsync is null, no request is sent and LoadInternal never runs, so
            // OnConfigurationLoaded is not called and the constructor values stay.
            if ((Service.SpcAsync != null))
                Service.SpcAsync.Execute(Properties.Resources.BBCommand, Properties.Resources.GetConfigurationCommand, Properties.Resources.XmlDataRequest, new TextResponseCallback(LoadInternal));
        }

        private void LoadInternal(String data)
        {
            if ((String.IsNullOrEmpty(data)))
            {
                LoadDefaultConfiguration();
                OnConfigurationLoaded();
                    
                return;
            }

            const string configdataend = "/Configuration";

            data = data.Trim();
            // The XML handed to the parser ends with the tag holding the first ordinal match of
            // "/Configuration", so anything after that marker is dropped; a reply without the
            // marker falls back to the built-in defaults.
            int start = data.IndexOf(configdataend, StringComparison.Ordinal);
            if (start < 0 || String.IsNullOrEmpty(data.Substring(start)))
            {
                LoadDefaultConfiguration();
                OnConfigurationLoaded();

                return;
            }

            try
            {
                // If no '>' follows the marker, IndexOf gives -1 and the length becomes 0. The
                // parser then throws on the empty string, which sends control to the catch.
                ParseXml(data.Substring(0, data.IndexOf('>', start) + 1));
            }
            catch (Exception exception)
            {
                Broadcast.AddIn.Log.Error(exception, false);
                // ParseXml sets properties as it reads, so values read before the failure stay
                // unless the default XML holds the same element.
                LoadDefaultConfiguration();

            }

            OnConfigurationLoaded();
        }

        private void LoadDefaultConfiguration()
        {
            try
            {
                string data = Properties.Resources.DefaultBcLinkServerConfiguration;
                data = data.Trim();
                ParseXml(data);
            }
            catch (Exception exception)
            {
                // If the default resource fails, the properties keep whatever they last held.
                Broadcast.AddIn.Log.Error(exception, false);
            }
        }

        private void ParseXml(String xml)
        {
            XmlReaderSettings settings = new XmlReaderSettings();

            // Characters outside the XML range are not rejected. A DTD is skipped instead of
            // raising the exception it would cause under the default Prohibit setting.
            settings.CheckCharacters = false;
            settings.IgnoreWhitespace = true;

            settings.DtdProcessing = DtdProcessing.Ignore;

            using (StringReader streamReader = new StringReader(xml))
            {
                using (XmlReader xmlReader = XmlReader.Create(streamReader, settings))
                {
                    while (xmlReader.Read())
                    {
                        // Elements are matched by name wherever they appear; a later element with
                        // the same name overwrites an earlier one. End tags carry no Value.
                        if (xmlReader.NodeType == XmlNodeType.Element && !string.IsNullOrEmpty(xmlReader.Name))
                        {
                            switch (xmlReader.Name)
                            {
                                case "UpdateFrequency":
                                {
                                    // The converted value is raised to at least
                                    // MinimumUpdateFrequency, so Value="200" ends as 500 and
                                    // Value="1000" stays 1000.
                                    UpdateFrequency = ToInt32(xmlReader.GetAttribute("Value"), MinimumUpdateFrequency);
                                    if (UpdateFrequency < MinimumUpdateFrequency)
                                    {
                                         UpdateFrequency = MinimumUpdateFrequency;
                                    }
                                    break;
                                }
                                case "AvailableFields":
                                {
                                    // Only the whole attribute is trimmed before splitting, so
                                    // "PRICE, ISSUER" yields " ISSUER" with a leading space, and
                                    // "A,,B" yields three entries with an empty middle one.
                                    string value = xmlReader.GetAttribute("Value");
                                    if (string.IsNullOrEmpty(value))
                                    {
                                        AvalaibleFields.Clear();
                                        AvalaibleFields.AddRange(MinimumAvailableFields.Split(new char[] { ',' }));
                                    }
                                    else
                                    {
                                        value = value.Trim();
                                        AvalaibleFields.Clear();
                                        AvalaibleFields.AddRange(value.Split(new char[] { ',' }));
                                    }
                                    break;
                                }
                                case "ClearTime":
                                {
                                    // The converted value is stored as is, with
                                    // MinimumClearLogFrequency passed to ToInt32 as its second
                                    // argument.
                                    ClearLogFrequency = ToInt32(xmlReader.GetAttribute("Value"), MinimumClearLogFrequency);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
