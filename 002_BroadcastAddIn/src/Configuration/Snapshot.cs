/*
 * Holds a link group with a minute count stored as an XML attribute, plus a lazily built shared
 * empty instance and a copy method.
 */
using System.Xml.Serialization;

namespace Broadcast.AddIn.Configuration
{
    public class Snapshot : BcLinkGroupBase, ICloneable<Snapshot>
    {
        private static Snapshot _empty;

        public static Snapshot Empty
        {
            get
            {
                if (_empty == null) _empty = new Snapshot { Minutes = 0, Type = GroupType.None };
                return _empty;
            }
        }

        public bool IsEmpty
        {
            // A snapshot with a real type but Minutes of 0 or -5 still counts as empty.
            get { return Type == GroupType.None || Minutes <= 0; }
        }

        [XmlAttribute]
        public int Minutes { get; set; }

        public Snapshot()
        {
        }

        public Snapshot(GroupType type, string name, int minutes)
            : base(type, name)
        {
            Minutes = minutes;
        }

        public Snapshot Clone()
        {
            // Copies Type, Name and Minutes through the three-argument constructor.
            return new Snapshot(Type, Name, Minutes);
        }
    }
}
