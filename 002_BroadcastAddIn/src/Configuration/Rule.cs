/*
 * Describes one configurable match rule that is stored as XML attributes and tested against a
 * symbol and field pair through the static Find method. Symbol drives the matching: setting it
 * rebuilds the cached List of comma-separated entries when it holds a '*', and Key is derived from
 * it on first read. Find rejects empty input, then IsSymbol picks wildcard-list, comma-list or
 * exact matching from the shape of Symbol, and only a symbol match goes on to the field check.
 * ValueType and both comparers live in an inner RuleDialog rule object.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Broadcast.AddIn.Business;
using Broadcast.AddIn.Controls;

namespace Broadcast.AddIn.Configuration
{
    public class Rule : ICloneable<Rule>
    {
        #region Fields

        /// <summary>
        /// Backing store for ValueType, InitialComparer and FinalComparer; each Rule, including a
        /// clone, gets its own instance.
        /// </summary>
        private Controls.RuleDialog.Rule _rule = new Controls.RuleDialog.Rule();

        private static Rule _empty;
        private string _key = string.Empty;
        private string _symbol = string.Empty;
        private string field;
        private string[] list;

        #endregion

        #region Properties

        /// <summary>
        /// Created on first read and then returned as the same object every time; its ValueType is
        /// None, so IsEmpty is true for it.
        /// </summary>
        public static Rule Empty
        {
            get
            {
                if (_empty == null)
                {
                    _empty = new Rule();
                    _empty.ValueType = ValueType.None;
                }

                return _empty;
            }
        }

        /// <summary>
        /// Depends only on ValueType, so a Rule from the parameterless constructor is empty
        /// whatever its Symbol or Field.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return this.ValueType == ValueType.None;
            }
        }

        [XmlAttribute]
        [DefaultValue("")]
        public string Symbol
        {
            get
            {
                return _symbol;
            }
            set
            {
                _symbol = value;
                // Recomputed on every assignment so List follows Symbol, including after XML
                // deserialization, since List itself is not serialized; a Symbol without '*'
                // leaves List null.
                List = IsLike && IsList ? LoadList() : null;
            }
        }

        [XmlIgnore]
        public string[] List
        {
            get
            {
                return list;
            }
            private set
            {
                list = value;
            }
        }

        [DefaultValue("")]
        [XmlAttribute]
        public string Field
        {
            get
            {
                return field;
            }
            set
            {
                field = value;
            }
        }

        /// <summary>
        /// DefaultValue lets XmlSerializer omit the attribute when it holds the default;
        /// InitialComparer has no such attribute and is always written.
        /// </summary>
        [DefaultValue(ValueType.None)]
        [XmlAttribute]
        public ValueType ValueType
        {
            get
            {
                return _rule.ValueType;
            }
            set
            {
                _rule.ValueType= value;                
            }
        }

        [XmlAttribute]
        public ComparerType InitialComparer
        {
            get
            {
                return _rule.InitialComparer;
            }
            set
            {
                _rule.InitialComparer = value;
            }
        }

        [XmlAttribute]
        public string InitialValue { get; set; }

        [DefaultValue(ConditionType.None)]
        [XmlAttribute]
        public ConditionType Condition { get; set; }

        [XmlAttribute]
        [DefaultValue(ComparerType.None)]
        public ComparerType FinalComparer
        {
            get
            {
                return _rule.FinalComparer;
            }
            set
            {
                _rule.FinalComparer = value;
            }

        }

        [DefaultValue("")]
        [XmlAttribute]
        public string FinalValue { get; set; }

        public string Key
        {
            get
            {
                // Computed on the first read where Symbol is non-empty and reused afterwards; for
                // example Symbol "=AB*" gives Key "AB".
                if (_key == null || _key == string.Empty)
                {
                    if (!string.IsNullOrEmpty(Symbol))
                    {
                        _key = Symbol.Replace("=", string.Empty);
                        _key = _key.Replace("*", string.Empty);
                    }
                }

                return _key;
            }
        }

        public bool IsLike
        {
            get
            {
                return (string.IsNullOrEmpty(Symbol) || Symbol.IndexOf("*", StringComparison.Ordinal) == -1) ? false : true;
            }
        }

        public bool IsList
        {
            get
            {
                // Matches when Symbol holds at least one uppercase ASCII letter, '*' or '?', so
                // any Symbol for which IsLike is true is also IsList.
                return string.IsNullOrEmpty(Symbol) ? false : Regex.IsMatch(Symbol, @"[A-Z\*\?]{1,}");
            }
        }

        #endregion

        #region Constructors

        public Rule()
        {
            // Assigning through the Symbol property also sets List, here to null.
            Symbol = string.Empty;
            Field = string.Empty;
            this.ValueType = ValueType.None;
            InitialComparer = ComparerType.None;
            InitialValue = string.Empty;
            Condition = ConditionType.None;
            FinalComparer = ComparerType.None;
            FinalValue = string.Empty;
        }

        public Rule(string symbol, string field, ValueType valueType, ComparerType initialComparer, string initialValue, ConditionType condition, ComparerType finalComparer, string finalValue)
        {
            Symbol = symbol;
            Field = field;
            this.ValueType = valueType;
            InitialComparer = initialComparer;
            InitialValue = initialValue;
            Condition = condition;
            FinalComparer = finalComparer;
            FinalValue = finalValue;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Removes every '=' and splits on commas; only the whole string is trimmed, not each
        /// entry. For example "=AB*,CD" yields ["AB*", "CD"].
        /// </summary>
        public string[] LoadList()
        {
            if (string.IsNullOrEmpty(Symbol))
            {
                return null;
            }

            var values = Symbol.Trim().Replace("=", string.Empty);
            return values.Split(new[] { ',' });
        }

        #endregion


        #region Private Methods

        private static bool IsSymbol(string symbol, Rule rule)
        {
            // Wildcard list: entries are tested in order and the first match returns true; List is
            // loaded here if it is still null.
            if (rule.IsLike && rule.IsList)
            {
                if (rule.List == null)
                {
                    rule.List = rule.LoadList();
                }

                var items = rule.List;
                var index = 0;

                while (index < items.Length)
                {
                    var item = items[index];

                    // Entries with '*' match by prefix with all '*' removed, using
                    // culture-sensitive, case-sensitive StartsWith; the others must equal symbol
                    // ignoring case. With List ["AB*", "CD"], "ABX" and "cd" match, "XAB" does
                    // not.
                    if (item.IndexOf("*", StringComparison.Ordinal) > -1)
                    {
                        var prefix = item.Replace("*", string.Empty);

                        if (symbol.StartsWith(prefix))
                        {
                            return true;
                        }
                    }
                    else if (string.Compare(symbol, item, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }

                    index++;
                }

                return false;
            }

            if (rule.IsLike)
            {
                return symbol.StartsWith(rule.Key);
            }

            if (rule.IsList)
            {
                // Wrapping both sides in commas keeps partial entries from matching: Key "AB,CD"
                // becomes ",AB,CD,", which contains ",CD," but not ",C,". This check is
                // case-sensitive.
                return string.Format(",{0},", rule.Key).Contains(string.Format(",{0},", symbol));
            }

            return string.Compare(symbol, rule.Key, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private static bool IsField(string field, Rule rule)
        {
            // Case-insensitive; a null rule.Field never equals the non-empty field that Find
            // passes in.
            return string.Compare(rule.Field, field, true) == 0;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Goes through the full constructor, so List is rebuilt from Symbol and Key is derived
        /// again on first read rather than copied.
        /// </summary>
        public Rule Clone()
        {
            return new Rule(Symbol, Field, this.ValueType, InitialComparer, InitialValue, Condition, FinalComparer, FinalValue);
        }

        public static bool Find(string symbol, string field, Rule rule)
        {
            // An empty symbol or field never matches, whatever the rule holds.
            if (string.IsNullOrEmpty(symbol) || string.IsNullOrEmpty(field))
            {
                return false;
            }

            return IsSymbol(symbol, rule) ? IsField(field, rule) : false;
        }

        #endregion
    }
}
