/*
 * Keeps the configured snapshots as a list that writes its own XML: an optional ForceUpdate
 * attribute, then one element per Snapshot from a shared static serializer. ReadXml leaves the
 * list as it is. IEditableObject lets a ForceUpdate change be started, committed or rolled back,
 * with a private struct holding the saved value.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Broadcast.AddIn.Configuration
{
    public class SnapshotList : List<Snapshot>, IXmlSerializable, IEditableObject
    {
        /// <summary>
        /// Built in the static constructor from one empty qualified name, so serialized Snapshot
        /// elements carry no xmlns declarations.
        /// </summary>
        private static readonly XmlSerializerNamespaces NamespaceEmpty;
        private static readonly XmlSerializer Serializer;

        private SnapshotListProperties Backup;
        private bool _isEdit;

        [XmlAttribute("ForceUpdate")]
        public bool ForceUpdate { get; set; }

        [XmlIgnore]
        public bool IsEdit { get { return _isEdit; } private set { _isEdit = value; } }

        public SnapshotList()
        {
            ForceUpdate = false;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
        public void ReadXml(System.Xml.XmlReader reader) { }
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            try
            {
                // The attribute is written only when true, so a false value shows up as its
                // absence.
                if (ForceUpdate)
                    writer.WriteAttributeString("ForceUpdate", ForceUpdate.ToString());

                if (Count > 0)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        Serializer.Serialize(writer, this[i], NamespaceEmpty);
                    }
                }
            }
            catch (System.Exception exception)
            {
                // The error is logged and not rethrown, so the enclosing serialization carries on
                // with whatever was already written.
                Broadcast.AddIn.Log.Error("Snapshot configuration read failure.", exception, false);
            }
        }

        static SnapshotList()
        {
            NamespaceEmpty = new XmlSerializerNamespaces(new[] { System.Xml.XmlQualifiedName.Empty });
            Serializer = new XmlSerializer(new XmlReflectionImporter(string.Empty).ImportTypeMapping(typeof(Snapshot)));
        }
        #region --------------IEditableObject--------------
        public void BeginEdit()
        {
            // A repeated BeginEdit keeps the first saved value, so CancelEdit restores the state
            // from before the outermost edit.
            if (IsEdit)
                return;

            IsEdit = true;
            this.Backup = new SnapshotListProperties();
            this.Backup.ForceUpdate = this.ForceUpdate;
        }
        public void CancelEdit()
        {
            if (!IsEdit)
                return;

            IsEdit = false;
            this.ForceUpdate = this.Backup.ForceUpdate;
        }
        public void EndEdit()
        {
            if (!IsEdit)
                return;

            IsEdit = false;
            this.Backup.ForceUpdate = this.ForceUpdate;
        }
        private struct SnapshotListProperties
        {
            internal bool ForceUpdate;
        }
        #endregion
    }
}
