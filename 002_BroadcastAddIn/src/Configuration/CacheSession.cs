/*
 * Holds a cache session name and a persistence flag, both serialized as XML attributes; two
 * sessions count as equal when their names match ignoring case.
 */
using System;
using System.Xml.Serialization;

namespace Broadcast.AddIn.Configuration
{
    [Serializable]
    public class CacheSession : IEquatable<CacheSession>
    {
        //Ctor
        public CacheSession()
        {
            Name = string.Empty;
            Persist = false;
        }
        public CacheSession(string name, bool persist)
        {
            Name = name;
            Persist = persist;
        }
        public bool Equals(CacheSession other)
        {
            return Name.Equals(other.Name, StringComparison.OrdinalIgnoreCase);
        }


        private string _name;

        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            set
            {
                // Null becomes empty and other names are stored lowercased, so "Main" is kept as
                // "main" and the case-insensitive Equals compares already normalized values.
                _name = string.IsNullOrEmpty(value) ? string.Empty : value.ToLowerInvariant();
            }
        }

        private bool _persist;

        [XmlAttribute]
        public bool Persist
        {
            get { return _persist; }
            set { _persist = value; }
        }
    }
}
