/*
 * Keeps a list of CacheSession entries that are addressed by name. Every name-based lookup, add,
 * update and removal first passes the name through SR.Parse, then finds the entry by list equality
 * against a probe CacheSession built from that name. AddOrUpdate is the only member here that sets
 * Persist by name. A missing name reads back as one shared empty session rather than null.
 */
using System;
using System.Collections.Generic;

using AESpcNET.Utility;

namespace Broadcast.AddIn.Configuration
{
    [Serializable]
    [System.Xml.Serialization.XmlRoot(IsNullable = true)]
    public class CacheSessionCollection : List<CacheSession>
    {
        /// <summary>
        /// One instance is shared by every collection and returned by the name indexer on each
        /// miss, so a change made to it is seen by all later misses.
        /// </summary>
        private static readonly CacheSession CacheEmpty;

        static CacheSessionCollection()
        {
            CacheEmpty = new CacheSession();
        }

        #region Public Properties...
        public CacheSession this[string name]
        {
            get
            {
                name = SR.Parse(name);
                int index = IndexOf(name);
                if (index > -1 && index < this.Count)
                    return this[index];
                else
                    return CacheEmpty;
            }
        }
        #endregion

        #region Public Methods...
        public CacheSessionCollection()
        {
        }

        public bool Contains(string name)
        {
            name = SR.Parse(name);
            return base.Contains(new CacheSession(name, false));
        }

        public void AddOrUpdate(string name, bool persist)
        {
            name = SR.Parse(name);
            int index = IndexOf(name);
            if (index <= -1 || index >= this.Count)
                this.Add(new CacheSession(name, persist));
            else
                this[index].Persist = persist;
        }

        public void Remove(string name)
        {
            name = SR.Parse(name);
            int index = this.IndexOf(name);
            if (index > -1 && index < this.Count)
                this.RemoveAt(index);
        }
        #endregion

        #region Private Methods...
        private int IndexOf(string name)
        {
            name = SR.Parse(name);
            return base.IndexOf(new CacheSession(name, false));
        }
        #endregion
    }
}
