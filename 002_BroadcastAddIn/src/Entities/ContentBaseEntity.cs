/*
 * Base for content entities that take their options from a dictionary of argument keys, each
 * mapped to a list of values. Each Get...Argument method looks up its resource key and stores the
 * list's first value in a property. It then removes that key so later handlers see only unused
 * arguments. A key that is missing or has an empty list leaves the constructor default in place.
 */
using System.Collections.Generic;
using ExcelDna.Integration;
using Broadcast.AddIn.Properties;
using System.ComponentModel;

namespace Broadcast.AddIn.Entities
{
	public abstract class ContentBaseEntity
    {
		public const string TitleKey = "TITULO";
		public const int DefaultLines = -1;

		protected ExcelReference _caller;
		
		public abstract string ObserverKey { get; }
		
		public virtual bool ShowTitle { get; protected set; }
		
		public virtual System.ComponentModel.ListSortDirection SortDirection { get; protected set; }

		public virtual string SortField { get; protected set; }

		public virtual ExcelReference Caller
		{
			get { return _caller; }
			protected set { _caller = value; }
		}

		public virtual List<string> Fields { get; protected set; }

		public virtual int Lines { get; protected set; }

		public ContentBaseEntity()
		{
			ShowTitle = false;
			SortDirection = ListSortDirection.Descending;
			SortField = string.Empty;
			Fields = new List<string>();
			// Equals DefaultLines, which GetLinesArgument also passes to DataParser.ToInt32.
			Lines = -1;
		}

		#region Save
		internal virtual bool HasCache()
		{
			// Returns true for every entity unless a subclass overrides it.
			return true;
		}
		#endregion

		#region Arguments
		protected virtual void GetShowTitleArgument(Dictionary<string, List<string>> dict)
		{
			List<string> temp;
			if (dict.TryGetValue(Resources.RTD_SHOW_TITLE, out temp))
			{
				if (temp != null && temp.Count > 0)
				{
					ShowTitle = DataParser.ToBoolean(temp[0], false);
					// The key is removed only after a non-empty list is read, so a key with a null
					// or empty list stays in the dictionary.
					dict.Remove(Resources.RTD_SHOW_TITLE);
				}
			}
		}

		protected virtual void GetOrderArgument(Dictionary<string, List<string>> dict)
		{
			List<string> temp;
			// The up key is checked first, so when both keys are present the sort is ascending and
			// the down key stays in the dictionary.
			if (dict.TryGetValue(Resources.RTD_TYPE_ORDER_UP, out temp) && temp != null && temp.Count > 0)
			{
				SortDirection = ListSortDirection.Ascending;
				SortField = temp[0];
				dict.Remove(Resources.RTD_TYPE_ORDER_UP);
			}
			else if (dict.TryGetValue(Resources.RTD_TYPE_ORDER_DOWN, out temp) && temp != null && temp.Count > 0)
			{
				SortDirection = ListSortDirection.Descending;
				SortField = temp[0];
				dict.Remove(Resources.RTD_TYPE_ORDER_DOWN);
			}
		}

		protected virtual void GetLinesArgument(Dictionary<string, List<string>> dict)
		{
			List<string> temp;
			if (dict.TryGetValue(Resources.RTD_TYPE_LINE, out temp))
			{
				if (temp != null && temp.Count > 0)
				{
					Lines = DataParser.ToInt32(temp[0], DefaultLines);
					dict.Remove(Resources.RTD_TYPE_LINE);
				}
			}
		}
		#endregion
	}
}
