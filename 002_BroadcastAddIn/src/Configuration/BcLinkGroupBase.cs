/*
 * Describes one configuration rule, backed by a Contributor that stores its type, name and key,
 * and decides whether a symbol or field name matches it. The Name setter drives the state: it
 * refreshes the cached List, while IsList and IsLike classify the name by pattern. The static
 * FindSymbolOrField then picks exact, list, wildcard or combined matching from those two flags.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using Broadcast.AddIn.Business;

namespace Broadcast.AddIn.Configuration
{
    public abstract class BcLinkGroupBase
    {
        private string[] _list;
        /// <summary>
        /// Backing store for Type, Name and Key; it must exist before any property setter runs,
        /// which is why both constructors create it first.
        /// </summary>
        private Contributor _rule;

        [XmlAttribute]
        public GroupType Type
        {
            get { return _rule.Type; }
            set { _rule.Type = value; }
        }


        [XmlAttribute]
        [DefaultValue("")]
        public string Name
        {
            get { return _rule.Name; }
            set
            {
                _rule.Name = value as string;
                // The split list is cached only for names that are both list and wildcard forms;
                // other names clear it, and IsSymbolOrField reloads it on demand if it is still
                // null.
                List = IsList && IsLike ? LoadList() : null;
            }
        }


        [XmlIgnore]
        public string[] List
        {
            get { return _list; }
            private set { _list = value; }
        }


        public bool IsList
        {
            get { return !string.IsNullOrEmpty(Name) && Regex.IsMatch(Name, RegularExpression.List); }
        }
        
        public bool IsLike
        {
            get { return !string.IsNullOrEmpty(Name) && Name.IndexOf(RegularExpression.Like, StringComparison.Ordinal) > -1; }
        }


        public string Key
        {
            get
            {
                // Derived lazily on first read by stripping the wildcard and field markers from
                // Name, then cached in the Contributor, so a later Name change keeps the earlier
                // key unless the stored key is empty.
                if (string.IsNullOrEmpty(_rule.Key) && !string.IsNullOrEmpty(Name))
                {
                    _rule.Key = Name.Replace(RegularExpression.Wildcard, string.Empty);
                    _rule.Key = _rule.Key.Replace(Catalog.Fields, string.Empty);
                }

                return _rule.Key;
            }
        }
        internal int Index = 0;
        
        //Ctor
        public BcLinkGroupBase()
        {
            _rule = new Contributor();
            _rule.Name = string.Empty;
            Type = GroupType.None;
            Name = string.Empty;
        }

        public BcLinkGroupBase(GroupType type, string name)
        {
            _rule = new Contributor();
            _rule.Name = string.Empty;
            Type = type;
            Name = name;
        }


        //List of symbols or fields
        public string[] LoadList()
        {
            if (string.IsNullOrEmpty(Name))
                return null;

            // Lowercases before removing the symbols marker, then splits on commas; empty entries
            // from doubled commas stay in the array as empty strings.
            string symbols = Name.ToLowerInvariant().Replace(Catalog.Symbols, string.Empty);
            return symbols.Split(new[] {','});
        }


        //Rule
        public static bool FindSymbolOrField(string symbolOrField, BcLinkGroupBase rule)
        {
            // A null or empty candidate never matches, whatever the rule.
            return !string.IsNullOrEmpty(symbolOrField) && IsSymbolOrField(symbolOrField, rule);
        }

        public static bool FindApplication(BcLinkGroupBase rule)
        {
            return rule.Type == GroupType.Application;
        }

        private static bool IsSymbolOrField(string symbolOrField, BcLinkGroupBase rule)
        {
            // Checks run from most to least specific: combined list-and-wildcard, wildcard only,
            // list only, then a plain case-insensitive comparison with Key.
            if (rule.IsLike && rule.IsList)
            {
                if (rule.List == null)
                    rule.List = rule.LoadList();

                string[] list = rule.List;
                for (int i = 0; i < list.Length; i++)
                {
                    string symbol = list[i];
                    // Entries carrying the group marker become wildcard patterns once their prefix
                    // is removed; other entries must equal the candidate ignoring case.
                    if (symbol.IndexOf(RegularExpression.Group, StringComparison.Ordinal) > -1)
                    {
                        string group = symbol.Replace(RegularExpression.GroupPrefix, string.Empty);
                        if (ContributorValidator.IsWildCard(symbolOrField, group))
                            return true;
                    }
                    else if (string.Compare(symbolOrField, symbol, StringComparison.OrdinalIgnoreCase) == 0)
                        return true;
                }
                return false;
            }

            if (rule.IsLike)
                return ContributorValidator.IsWildCard(symbolOrField, rule.Key);

            // Wraps the key and the candidate in the list and item formats and tests containment,
            // so matching is a substring test on the formatted text rather than a split.
            if (rule.IsList)
                return string.Format(RegularExpression.ListFormat, rule.Key)
                    .Contains(string.Format(RegularExpression.ItemFormat, symbolOrField));

            return string.Compare(symbolOrField, rule.Key, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
