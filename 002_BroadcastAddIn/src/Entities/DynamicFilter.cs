/*
 * Builds per-field filter values and decides whether a set of dynamic properties passes them.
 * GetFilterArguments turns string lists keyed by quote field name into typed values through
 * TryGetTypedValue, and Add stores them in Filters. Contains then checks every stored key that the
 * element carries. Strings match by substring. One or two other values act as an equality or an
 * inclusive range, and longer lists need an exact member. Filters must be filled before Contains
 * is called, because it is the only state those steps share.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using AESpcNET;

namespace Broadcast.AddIn.Entities
{
    /// <summary>
    /// Summary description for DynamicFilter.
    /// </summary>
    public class DynamicFilter : ContentBaseEntity
    {
        #region Fields (8) 
        internal object[] _arguments;
        internal bool _searchInitialized;
        internal string _searchKey;
        internal string _observerKey;
        internal string _symbol;
        internal DateTime _initialDate;
        internal string _fieldsText;
        internal Period _period;
        #endregion Fields 
        
        #region Properties (1)

        /// <summary>
        /// Always an empty string, whatever the filter holds.
        /// </summary>
        public override string ObserverKey 
        {
            get { return string.Empty; }
        }

        #endregion Properties 

        #region Methods (14) 

        public void Add(string propertyName, List<IComparable> filters)
        {
            if (string.IsNullOrEmpty(propertyName)) 
                return;

            if(filters == null)
                return;

            if(filters.Count == 0) 
                return;
            
            // Dictionary.Add throws if the same property name is added twice, so each field can
            // hold only one value list.
            Filters.Add(propertyName, filters);
        }

        /// <summary>
        /// Verifica se um elemento está contido neste Filtro
        /// </summary>
        public virtual bool Contains(DynamicProperty properties)
        {
            // Keys combine with AND and values within a key with OR. An empty Filters, or one
            // whose keys are all absent from the element, yields true.
            foreach (KeyValuePair<string, List<IComparable>> item in Filters)
            {
                if (item.Value == null)
                    continue;

                if (item.Value.Count <= 0)
                    continue;
         
                if (string.IsNullOrEmpty(item.Key))
                    continue;

                // A filtered field the element does not carry is skipped, not treated as a
                // failure.
                if (!properties.ContainsProperty(item.Key))
                    continue;

                if (!Contains(properties[item.Key], item.Value))
                    return false;
            }

            return true;
        }

        protected bool TryGetTypedValue(string key, string value, out IComparable typedValue)
        {
            // The raw string is the fallback, so string-typed fields and any type not listed below
            // keep their text.
            typedValue = value;

            QuoteFieldInfo quoteFieldInfo;
            // An unknown field name returns false, and GetFilterArguments then drops that value.
            if (!Service.SpcAsync.TryGetQuoteFieldInfo(key, out quoteFieldInfo))
                return false;

            switch (quoteFieldInfo.DataType)
            {
                case AESpcNET.QuoteDataType.ariQuoteDataBoolean:
                    typedValue = (IComparable)DataParser.ToExcelBoolean(value);
                    break;
                case AESpcNET.QuoteDataType.ariQuoteDataDateTime:
                    typedValue = (IComparable)DataParser.ToExcelOADate(value);
                    break;
                case AESpcNET.QuoteDataType.ariQuoteDataSingle:
                case AESpcNET.QuoteDataType.ariQuoteDataInt32:
                case AESpcNET.QuoteDataType.ariQuoteDataDouble:
                case AESpcNET.QuoteDataType.ariQuoteDataCurrency:
                case AESpcNET.QuoteDataType.ariQuoteDataInt16:
                    // All numeric quote types become the same parsed double, so range checks
                    // compare like with like.
                    typedValue = DataParser.ToExcelDouble(value) as IComparable;
                    break;
                case AESpcNET.QuoteDataType.ariQuoteDataSmallString:
                case AESpcNET.QuoteDataType.ariQuoteDataReservedObject:
                case AESpcNET.QuoteDataType.ariQuoteDataBigString:
                case AESpcNET.QuoteDataType.ariQuoteDataMediumString:
                case AESpcNET.QuoteDataType.ariQuoteDataSByte:
                case AESpcNET.QuoteDataType.ariQuoteDataUInt16:
                case AESpcNET.QuoteDataType.ariQuoteDataUInt64:
                case AESpcNET.QuoteDataType.ariQuoteDataUInt32:
                case AESpcNET.QuoteDataType.ariQuoteDataError:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Obtém os elementos para ser utilizados no método do Symbol Set
        /// </summary>
        protected virtual  void GetFilterArguments(Dictionary<string, List<string>> dict)
        {
            foreach (KeyValuePair<string, List<string>> item in dict)
            {
                List<IComparable> typedValues = new List<IComparable>();

                foreach (string strValue in item.Value)
                {
                    IComparable typedValue = null;

                    if(TryGetTypedValue(item.Key, strValue as string, out typedValue))
                    (typedValues as List<IComparable>).Add(typedValue);
                }

                // A key whose values all failed typing is never added, which keeps Add from
                // silently rejecting an empty list.
                if (typedValues.Count > 0)
                    Add(item.Key, typedValues as List<IComparable>);
            }
        }

        private bool ContainsList(List<IComparable> filterList, IComparable value )
        {
            if (value == null) return false;
            if (string.IsNullOrEmpty(value.ToString())) return false;

            // An exact match is tried first, and the culture-aware substring scan below runs only
            // when it fails.
            if (filterList.Contains(value)) return true;

            string text = value.ToString();
            bool found = false;

            foreach (var filterValue in filterList)
            {
                // A filter longer than the text cannot be inside it, so it is skipped without a
                // search.
                if (text.Length < filterValue.ToString().Length) continue;

                // The search ignores case and accents. For example, text "Petróleo SA" matches
                // filter "petroleo".
                if (CultureInfo.CurrentCulture.CompareInfo.IndexOf(text, filterValue.ToString(), CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) != -1)
                {
                    found = true;
                    break;
                }
            }

            return found;
        }

        private bool Contains(IComparable value, List<IComparable> list)
        {
            if (value == null) return false;
            if (list == null || list.Count == 0) return false;

            // String values bypass range logic and use substring matching instead.
            if (value is string) return ContainsList(list, value);

            try
            {
                // Three or more values are treated as a set of allowed values.
                if (list.Count > 2) return list.Contains(value);

                var item1 = list[0];
                // With one value both bounds are the same, so only that value passes. With [10,
                // 20], value 15 passes because Compare(15,10) ≥ 0 and Compare(15,20) ≤ 0. Value 25
                // fails.
                var item2 = list.Count == 2 ? list[1] : list[0];
                var comparer = Comparer<IComparable>.Default;

                if (item1 != null)
                    if (item2 is IComparable)
                        if (value != null)
                            if (item1.GetType() == value.GetType())
                                return comparer.Compare(value, item1 as IComparable) >= 0 && comparer.Compare(value, (IComparable)item2) <= 0;

            }
            catch (Exception ex)
            {

                Log.Warning(string.Format("{0} "+" {1} {2} ", this.GetType().Name, MethodInfo.GetCurrentMethod().Name, ex.Message));
            }
            // Reached when the type test fails or a comparison throws. The value is then accepted.
            return true;
        }

        #endregion Methods 

        #region Fields (2) 

        protected Dictionary<string, List<IComparable>> Filters =
            new Dictionary<string, List<IComparable>>(); 
        #endregion Fields 

        /// <summary>
        /// Hidden string (see DEVELOPERS.md): declared, not decoded.
        /// </summary>
        internal static string Ⴀ(int a, object b, int c, char d)
        {
            return null;
        }
    }
}
