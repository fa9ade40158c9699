/*
 * Narrows a list of keyed items to those whose key begins with a search prefix, using binary
 * search instead of a full scan. The constructor sorts the items once with an invariant-culture
 * string-sort comparer and keeps them as the original entry. Update locates the first and last
 * matching positions in that sorted array and stores the slice as the current entry, which Items,
 * Filter, Length and Any then read. An empty search restores the full list, and a search with no
 * match yields an empty list that still records the search text.
 */
using Broadcast.AddIn.Controls.Function.Assistants;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Broadcast.AddIn.Controls
{
    internal sealed class FilteredSource
    {
        #region Static
        /// <summary>
        /// The same comparer is used both to sort in the constructor and to search, so the binary
        /// searches see the order they expect.
        /// </summary>
        private static readonly CustomStringComparer stringComparer = new CustomStringComparer();
        /// <summary>
        /// Pairs a filter text with the items it selected; the original entry has an empty filter
        /// and holds every item.
        /// </summary>
        private struct SourceEntry
        {
            #region Methods
            #region Public
            public static SourceEntry GetEmpty(string filter)
            {
                return new SourceEntry(filter, new Item[0]);
            }

            public static SourceEntry Empty = new SourceEntry(string.Empty, new Item[0]);
            #endregion
            #endregion

            #region Properties
            #region Private
            private Item[] items;
            private string filter;
            #endregion
            #region Public
            public string Filter 
            { 
                get
                {
                    return this.filter;
                }
                private set
                {
                    this.filter = value;
                }
            }

            public Item[] Items
            {
                get
                {
                    return this.items;
                }
                private set
                {
                    this.items = value;
                }
            }
            #endregion
            #endregion

            #region Constructors
            public SourceEntry(string filter, Item[] items)
                : this()
            {
                this.Items = items;
                this.Filter = filter;
            }
            #endregion
        }
        private sealed class CustomStringComparer : StringComparer
        {
            #region Methods

            #region Public
            public override int Compare(string x, string y)
            {
                return string.Compare(x, y, CultureInfo.InvariantCulture, CompareOptions.StringSort);
            }

            public override bool Equals(string x, string y)
            {
                return this.Compare(x, y) == 0;
            }

            public override int GetHashCode(string obj)
            {
                return obj.GetHashCode();
            }

            /// <summary>
            /// Compares only the first y.Length characters of x with y, so "abc" starts with "ab".
            /// An empty or null prefix never matches.
            /// </summary>
            public bool StartsWith(string x, string y)
            {
                if (string.IsNullOrEmpty(y))
                    return false;
                return string.Compare(x, 0, y, 0, y.Length, CultureInfo.InvariantCulture, CompareOptions.StringSort) == 0;
            }
            #endregion
            #endregion
        }
        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Plain string equality against the current filter, so callers can tell whether a search
        /// text has already been applied.
        /// </summary>
        internal bool IsLast(string filter)
        {
            return this.current.Filter.Equals(filter);
        }

        /// <summary>
        /// The sort puts every key with the same prefix in one contiguous run, so the result is a
        /// single slice. With sorted keys [a, ab, abc, abd, b] and "ab", the range is 1..3 and
        /// Take(3 - 1 + 1) returns ab, abc and abd. The search must not be null, because Length is
        /// read first.
        /// </summary>
        internal void Update(string search)
        {
            if (search.Length == 0)
            {
                this.current = this.original;
                return;
            }
            int startIndex = 0;
            int endIndex = 0;
            if (!TryGetIndexRange(this.original.Items, search, out startIndex, out endIndex))
            {
                this.current = SourceEntry.GetEmpty(search);
                return;
            }
            // The slice always comes from the original items, not the current ones, so a shorter
            // or different search still sees every item.
            this.current = new SourceEntry(search, this.original.Items.Skip(startIndex).Take((endIndex - startIndex) + 1).ToArray());
        }

        internal bool Any()
        {
            return this.current.Items.Any();
        }

        /// <summary>
        /// Returns false when no key has the prefix; otherwise the end search starts at the found
        /// start so it only looks forward.
        /// </summary>
        private bool TryGetIndexRange(Item[] collection, string search, out int startIndex, out int endIndex)
        {
            startIndex = -1;
            endIndex = -1;
            startIndex = BinarySearchStartIndex(collection, search);
            if (startIndex < 0)
                return false;
            endIndex = BinarySearchEndIndex(collection, search, startIndex);
            return startIndex <= endIndex;
        }

        /// <summary>
        /// A match is recorded and the search keeps going left to find an earlier match. In the
        /// list above it checks abc (match, go left), then a (smaller, go right), then ab (match),
        /// and returns 1.
        /// </summary>
        private int BinarySearchStartIndex(Item[] collection, string search)
        {
            int start = 0;
            int end = collection.Length - 1;
            int foundStartIndex = -1;
            while (start <= end)
            {
                int index = start + ((end - start) / 2);
                if (stringComparer.StartsWith(collection[index].Key, search))
                {
                    foundStartIndex = index;
                    end = index - 1;
                }
                else if (stringComparer.Compare(collection[index].Key, search) > 0)
                {
                    end = index - 1;
                }
                else
                {
                    start = index + 1;
                }
            }
            return foundStartIndex;
        }

        /// <summary>
        /// This mirrors the start search but keeps going right after a match, so it stops at the
        /// last key in the run. From 1 it checks abc, then abd (both match), then b (larger), and
        /// returns 3.
        /// </summary>
        private int BinarySearchEndIndex(Item[] collection, string search, int startIndex)
        {
            int start = startIndex;
            int end = collection.Length - 1;
            int foundEndIndex = -1;

            while (start <= end)
            {
                int index = start + ((end - start) / 2);
                if (stringComparer.StartsWith(collection[index].Key, search))
                {
                    foundEndIndex = index;
                    start = index + 1;
                }
                else if (stringComparer.Compare(collection[index].Key, search) > 0)
                {
                    end = index - 1;
                }
                else
                {
                    start = index + 1;
                }
            }
            return foundEndIndex;
        }
        #endregion

        #endregion

        #region Properties

        #region Private
        private SourceEntry original;
        private SourceEntry current;
        #endregion

        #region Internal
        internal Item[] Items
        {
            get
            {
                return this.current.Items;
            }
        }
        internal string Filter
        {
            get
            {
                return this.current.Filter;
            }
        }
        #endregion

        #region Public
        /// <summary>
        /// The original filter is empty, so this is true only when no search is applied; an empty
        /// result from a non-empty search is not original.
        /// </summary>
        public bool IsOriginal
        {
            get
            {
                return this.original.Filter.Equals(this.current.Filter);
            }
        }

        public int Length
        {
            get
            {
                return this.current.Items.Length;
            }
        }
        #endregion

        #endregion

        #region Constructors
        public FilteredSource()
        {
            this.current = this.original = SourceEntry.Empty;
        }

        /// <summary>
        /// Sorts by Key before storing, and the binary searches rely on that order.
        /// </summary>
        public FilteredSource(IEnumerable<Item> items)
        {
            items = items.OrderBy(e => e.Key, stringComparer);
            this.current = this.original = new SourceEntry(string.Empty, items.ToArray());
        }
        
        #endregion
    }
}
