/*
 * Represents one worksheet data-set request built from the calling cell, a symbol, a search string
 * and a raw argument array, and derives filter settings from them lazily. The first read of
 * SearchKey or Fields splits the search string into a key and upper-cased field names. The first
 * read of the sort, title or line settings, or a Contains call, parses the arguments into a
 * key-to-values dictionary and hands it to the order, title, lines and filter readers. Properties
 * can also be read by name through a shared descriptor cache, and ObserverKey joins all inputs
 * with the caller's address into one cached key.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using ExcelDna.Integration;
using Broadcast.AddIn.Business;
using Broadcast.AddIn.Common;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Controls;
using Broadcast.AddIn.Integration;
using Broadcast.AddIn.Properties;

namespace Broadcast.AddIn.Entities
{
    public class DataSetEntity : DynamicFilter
    {
        #region Fields

        /// <summary>
        /// Shared by all instances and filled on first use, so the reflection lookup runs once per
        /// process.
        /// </summary>
        private static PropertyDescriptorCollection _propertyCollection = null;

        private string _symbol = null;
        private string _search = null;

        /// <summary>
        /// Set before parsing starts, so parsing runs at most once per instance.
        /// </summary>
        private bool _argumentsInitialized = false;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Hides the base collection so name lookups see this type's properties, such as Symbol and
        /// SearchKey.
        /// </summary>
        protected static new PropertyDescriptorCollection PropertyCollection
        {
            get
            {
                if (_propertyCollection == null)
                {
                    _propertyCollection = TypeDescriptor.GetProperties(typeof(DataSetEntity));
                }

                return _propertyCollection;
            }
        }

        public string Symbol
        {
            get
            {
                return this._symbol;
            }
        }

        public string SearchKey
        {
            get
            {
                this.InitializeSearchArguments();

                return base._searchKey;
            }
        }

        public override List<string> Fields
        {
            get
            {
                // Parsing happens on first read, so the base list is replaced before it is
                // returned.
                this.InitializeSearchArguments();

                return base.Fields;
            }
        }

        public override ListSortDirection SortDirection
        {
            get
            {
                // The getters for sort, title and lines all parse the arguments first, so query
                // values override the defaults set in InitializeArguments.
                this.InitializeArguments();

                return base.SortDirection;
            }
        }

        public override string SortField
        {
            get
            {
                this.InitializeArguments();

                return base.SortField;
            }
        }

        public override bool ShowTitle
        {
            get
            {
                this.InitializeArguments();

                return base.ShowTitle;
            }
        }

        public override int Lines
        {
            get
            {
                this.InitializeArguments();

                return base.Lines;
            }
        }

        public override string ObserverKey
        {
            get
            {
                // An empty key counts as unbuilt, so after a failure the next read tries to build
                // it again.
                if (string.IsNullOrEmpty(_observerKey))
                {
                    try
                    {
                        var observerKey = new StringBuilder();
                        observerKey.Append(_symbol);
                        observerKey.Append(_search);
                        // Each argument's text is appended with no separator. A null array throws
                        // here, which is logged, and the key is left empty.
                        observerKey.Append(string.Concat<object>(_arguments));
                        observerKey.Append(XLRange.Address(_caller));

                        _observerKey = observerKey.ToString();
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, false);

                        _observerKey = string.Empty;
                    }
                }

                return _observerKey;
            }
        }
        #endregion Properties

        #region Constructors

        public DataSetEntity(ExcelReference caller, string symbol, string search, object[] arguments)
        {
            // Only stores the inputs; all parsing waits until a dependent property is first read.
            this._caller = caller;

            this._symbol = symbol;
            this._search = search;

            this._arguments = arguments;
        }

        #endregion Constructors

        #region Public members
        
        public bool TryGetPropertyValue(string propertyName, out string value)
        {
            return this.TryGetPropertyValue(propertyName, string.Empty, out value);
        }

        public bool TryGetPropertyValue(string propertyName, string format, out string value)
        {
            value = string.Empty;

            if (string.IsNullOrEmpty(propertyName))
            {
                return false;
            }

            // The lookup ignores case, so "symbol" finds Symbol.
            PropertyDescriptor descriptor = DataSetEntity.PropertyCollection.Find(propertyName, true);

            if (descriptor == null)
            {
                return false;
            }

            object result = descriptor.GetValue(this);

            if (result == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(format))
            {
                // A value that is not a string becomes null here, so with no format an int
                // property such as Lines returns false.
                value = (result as string);
            }
            else
            {
                // The caller's format is wrapped between two helper-built strings to form a
                // composite format string, which is then applied to the value.
                value = string.Format(WizardUnConvertedCellsControl.Ⴈ('û', 6, format, 68542108) + format + DynamicFilter.Ⴀ(8, null, 1663302775, ':'), result);
            }

            // True only when the text has at least one non-whitespace character.
            return string.IsNullOrWhiteSpace(value) == false;
        }
       #endregion Public members

        #region Override
        
        public override bool Contains(DynamicProperty properties)
        {
            // Filters must be parsed before the base comparison can use them.
            this.InitializeArguments();

            return base.Contains(properties);
        }
        #endregion Override

        #region Private members

        private void InitializeSearchArguments()
        {
            if (_searchInitialized)
            {
                return;
            }

            _searchInitialized = true;

            _searchKey = string.Empty;
            // A fresh list replaces any earlier one, so fields from an earlier search are dropped.
            base.Fields = new List<string>();

            if (string.IsNullOrEmpty(_search) == false)
            {
                // Splits on three helper-built separators plus the trimmed text of
                // ExcelEmpty.Value, and drops empty pieces. For example, pieces " price ", "bid"
                // and "ask" give key "price" and Fields "BID" and "ASK". Field pieces are
                // upper-cased but not trimmed.
                string[] parts = this._search.Split(new string[] { ContributorBaseBusiness.Ⴍ(null, 2119705785, 3), Resources.Ⴍ(3, 238072883, 8), FormulaBuilder.Ⴅ(6, 1282404153, 27, typeof(RuleDialog)), ExcelEmpty.Value.ToString().Trim() }, StringSplitOptions.RemoveEmptyEntries);
                
                if (parts.Length > 0)
                {
                    _searchKey = parts[0].Trim();

                    if (parts.Length > 1)
                    {
                        for (int i = 1; i < parts.Length; i++)
                        {
                            base.Fields.Add(parts[i].ToUpper());
                        }
                    }
                }
            }
        }

        private void InitializeArguments()
        {
            if (_argumentsInitialized)
            {
                return;
            }

            _argumentsInitialized = true;

            // Defaults apply whenever no argument supplies a value. A Lines value of -1 marks that
            // no line count was given.
            base.SortDirection = ListSortDirection.Ascending;
            base.SortField = string.Empty;

            base.ShowTitle = false;
            base.Lines = -1;

            var arguments = GetQueryArguments();

            this.GetOrderArgument(arguments);
            this.GetShowTitleArgument(arguments);
            this.GetLinesArgument(arguments);
            this.GetFilterArguments(arguments);
        }

        /// <summary>
        /// Text arguments and the first row of range arguments both become key-to-values entries.
        /// Null, empty and too-short arguments are skipped.
        /// </summary>
        private Dictionary<string, List<string>> GetQueryArguments()
        {
            var argument = new Dictionary<string, List<string>>();

            if (_arguments != null && _arguments.Length > 0)
            {
                foreach (object value in (object[])_arguments)
                {
                    if (value == null || string.IsNullOrEmpty(value.ToString()))
                    {
                        continue;
                    }

                    if (value is object[,] == false)
                    {
                        // "sort=price;desc" splits into sort, price and desc. The full split list
                        // is stored under "sort", and then its first element, the key itself, is
                        // removed, which leaves price and desc.
                        string[] pair = value.ToString().Trim().Split(new char[] { '=', ';' }, StringSplitOptions.RemoveEmptyEntries);

                        // A piece with no value, such as "sort=", cannot form a pair.
                        if (pair.Length < 2)
                        {
                            continue;
                        }

                        Utils.AddOrUpdate<List<string>>(argument, pair[0], new List<string>(pair));
                        argument[pair[0]].RemoveAt(0);

                        continue;
                    }

                    // Excel passes ranges as two-dimensional arrays. Only row 0 is read: column 0
                    // holds the key and the other columns hold its values.
                    var array = (value as object[,]);

                    // A range needs at least one row, plus a second column for a value.
                    if (array.GetLength(0) <= 0 || array.GetLength(1) < 2)
                    {
                        continue;
                    }

                    if (XLApp.IsValid(array[0, 0]) == false)
                    {
                        continue;
                    }

                    string key = array[0, 0].ToString().Trim();

                    // The capacity is the column count minus the key column.
                    Utils.AddOrUpdate<List<string>>(argument, key, new List<string>(array.GetLength(1) - 1));

                    for (int j = 1; j < array.GetLength(1); j++)
                    {
                        // Cells that are null or rejected by XLApp.IsValid are skipped, so the key
                        // can end up with an empty list.
                        if (array[0, j] == null || XLApp.IsValid(array[0, j]) == false)
                        {
                            continue;
                        }

                        argument[key].Add(array[0, j].ToString().Trim());
                    }
                }
            }

            return argument;
        }
        #endregion Private members
    }
}
