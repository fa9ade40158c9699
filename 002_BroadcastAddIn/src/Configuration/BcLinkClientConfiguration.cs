/*
 * Holds the add-in's client settings: a force-update flag, a snapshot list, and lists of Hour and
 * Rule entries. Load reads the XML file at FilePath with a forward-only XmlReader and sends each
 * element, by name, to a loader that either sets a flag or appends one new item to a collection.
 * FindHour and FindSnapshot look entries up by symbol in two passes: a symbol-or-field match
 * first, then an application match. FindRule does a single match. The constructors create the
 * collections that Load appends to and the Find methods search.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Broadcast.AddIn;

namespace Broadcast.AddIn.Configuration
{
    [Serializable]
    [XmlRoot(ElementName = "Configuration")]
    public class BcLinkClientConfiguration : ConfigurationSection
    {
        #region Property Declaration

        private bool forceUpdate;
        private SnapshotList snapshots;
        private List<Hour> hours;
        private List<Rule> rules;

        [XmlAttribute("ForceUpdate")]
        [DefaultValue(false)]
        public bool ForceUpdate
        {
            get { return forceUpdate; }
            set { forceUpdate = value; }
        }

        [XmlElement("SnapshotList")]
        public SnapshotList Snapshots
        {
            get { return snapshots; }
            set { snapshots = value; }
        }

        /// <summary>
        /// Hours and Rules carry no XML attributes, so XmlSerializer would write them as elements
        /// named after the properties. Load instead fills them from Hour and Rule elements wherever
        /// those appear.
        /// </summary>
        public List<Hour> Hours
        {
            get { return hours; }
            set { hours = value; }
        }

        public List<Rule> Rules
        {
            get { return rules; }
            set { rules = value; }
        }

        #endregion Property Declaration

        #region Constructors

        /// <summary>
        /// Creates empty collections so a fresh instance has empty lists rather than null ones.
        /// XmlSerializer also needs this parameterless constructor.
        /// </summary>
        public BcLinkClientConfiguration()
        {
            Snapshots = new SnapshotList();
            Hours = new List<Hour>();
            Rules = new List<Rule>();
        }

        /// <summary>
        /// Passes filePath to the base constructor. Load later reads the file named by FilePath.
        /// </summary>
        public BcLinkClientConfiguration(string filePath)
            : base(filePath)
        {
            Snapshots = new SnapshotList();
            Hours = new List<Hour>();
            Rules = new List<Rule>();
        } 

        #endregion Constructors

        /// <summary>
        /// A symbol-or-field match wins over an application match wherever each sits in the list.
        /// Null comes back when the list is null or empty, or when neither search finds anything.
        /// </summary>
        public Hour FindHour(string symbol)
        {
            if (Hours != null && Hours.Count > 0)
            {
                var hour = Hours.Find(item => BcLinkGroupBase.FindSymbolOrField(symbol, item));
                if (hour != null)
                    return hour;
                return Hours.Find(item => BcLinkGroupBase.FindApplication(item));
            }
            return null;
        }

        /// <summary>
        /// Uses the same two-pass search as FindHour, applied to the snapshot list.
        /// </summary>
        public Snapshot FindSnapshot(string symbol)
        {
            if (Snapshots != null && Snapshots.Count > 0)
            {
                var snapshot = Snapshots.Find(item => BcLinkGroupBase.FindSymbolOrField(symbol, item));
                if (snapshot != null)
                    return snapshot;
                return Snapshots.Find(item => BcLinkGroupBase.FindApplication(item));
            }
            return null;
        }

        /// <summary>
        /// Returns null only when no rules are loaded, but Rule.Empty when rules exist and none
        /// matches, so callers can tell the two cases apart.
        /// </summary>
        public Rule FindRule(string symbol, string field)
        {
            if (Rules != null && Rules.Count > 0)
            {
                var item = Rules.Find(i => Rule.Find(symbol, field, i));
                if (item != null)
                    return item;
                return Rule.Empty;
            }
            return null;
        }

        public override void Load()
        {
            // An unset or missing path returns quietly, leaves current values untouched and logs
            // nothing.
            if (string.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
                return;

            try
            {
                var input = File.ReadAllText(FilePath);
                if (string.IsNullOrEmpty(input))
                    return;
                var xmlReaderSettings = new XmlReaderSettings();
                // With CheckCharacters off, characters that are invalid in XML are read instead of
                // raising an error. DtdProcessing.Ignore skips a DOCTYPE instead of rejecting it.
                xmlReaderSettings.CheckCharacters = false;
                xmlReaderSettings.CloseInput = true;
                xmlReaderSettings.DtdProcessing = DtdProcessing.Ignore;
                xmlReaderSettings.IgnoreComments = true;
                xmlReaderSettings.IgnoreWhitespace = true;
                // Each NUL character becomes the literal text backslash, x, 0 before parsing
                // begins.
                input = input.Replace("\0", "\\x0");
                using (var stringReader = new StringReader(input))
                {
                    using (var xmlReader = XmlReader.Create(stringReader, xmlReaderSettings))
                    {
                        // Elements are matched by name at any depth, so a Snapshot outside
                        // SnapshotList is still added, and other element names are skipped. The
                        // lists are never cleared, so calling Load twice appends every item again.
                        while (xmlReader.Read())
                        {
                            if (xmlReader.NodeType != XmlNodeType.Element)
                                continue;

                            if (xmlReader.Name == "Configuration")
                                LoadConfigurationNode(xmlReader);
                            else if (xmlReader.Name == "SnapshotList")
                                LoadSnapshotListNode(xmlReader);
                            else if (xmlReader.Name == "Snapshot")
                                LoadSnapshotItemNode(xmlReader);
                            else if (xmlReader.Name == "Hour")
                                LoadHourNode(xmlReader);
                            else if (xmlReader.Name == "Rule")
                                LoadRuleNode(xmlReader);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including malformed XML, is logged and swallowed. Items added
                // before the failure stay in the collections.
                Broadcast.AddIn.Log.Error(string.Format("Unable to load the configuration file: {0}", FilePath), ex, false);
            }
        }

        private void LoadConfigurationNode(XmlReader xmlReader)
        {
            // False is passed as the fallback value when the attribute is absent.
            ForceUpdate = ToBoolean(xmlReader.GetAttribute("ForceUpdate"), false);
        }

        private void LoadSnapshotListNode(XmlReader xmlReader)
        {
            Snapshots.ForceUpdate = ToBoolean(xmlReader.GetAttribute("ForceUpdate"), false);
        }

        private void LoadSnapshotItemNode(XmlReader xmlReader)
        {
            var item = new Snapshot();
            // For example, <Snapshot Name="a" Minutes="5"/> without a Type gets
            // GroupType.Application and Minutes 5. With Minutes also missing, the fallback is 0.
            item.Type = ToEnum<GroupType>(xmlReader.GetAttribute("Type"), GroupType.Application);
            item.Name = ToUpper(xmlReader.GetAttribute("Name"));
            item.Minutes = ToInt32(xmlReader.GetAttribute("Minutes"), 0);
            Snapshots.Add(item);
        }

        private void LoadHourNode(XmlReader xmlReader)
        {
            var item = new Hour();
            item.Type = ToEnum<GroupType>(xmlReader.GetAttribute("Type"), GroupType.Application);
            item.Name = ToUpper(xmlReader.GetAttribute("Name"));
            // Unlike the other fields, StartTime and EndTime are converted with no fallback
            // argument.
            item.StartTime = ToTime(xmlReader.GetAttribute("StartTime"));
            item.EndTime = ToTime(xmlReader.GetAttribute("EndTime"));
            Hours.Add(item);
        }

        private void LoadRuleNode(XmlReader xmlReader)
        {
            var item = new Rule();
            item.Symbol = ToUpper(xmlReader.GetAttribute("Symbol"));
            item.Field = ToUpper(xmlReader.GetAttribute("Field"));
            // Each enum attribute on a rule falls back to its None member when it is not given.
            item.ValueType = ToEnum<ValueType>(xmlReader.GetAttribute("ValueType"), ValueType.None);
            item.InitialComparer = ToEnum<ComparerType>(xmlReader.GetAttribute("InitialComparer"), ComparerType.None);
            item.InitialValue = ToUpper(xmlReader.GetAttribute("InitialValue"));
            item.Condition = ToEnum<ConditionType>(xmlReader.GetAttribute("Condition"), ConditionType.None);
            item.FinalComparer = ToEnum<ComparerType>(xmlReader.GetAttribute("FinalComparer"), ComparerType.None);
            item.FinalValue = ToUpper(xmlReader.GetAttribute("FinalValue"));
            Rules.Add(item);
        }
    }
}
