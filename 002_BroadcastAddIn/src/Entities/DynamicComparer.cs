using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Broadcast.AddIn.Entities
{
	/// <summary>
	/// A comparer that compares <see cref="DynamicProperty"/> instances.
	/// </summary>
	public class DynamicComparer : IComparer<DynamicProperty>
	{
		private string _propertyName;
		private ListSortDirection sortDirection;

		/// <summary>
		/// Instantiates a new instance of the <see cref="DynamicComparer"/> class.
		/// </summary>
		/// <param name="propertyName">The name of the property to compare with.</param>
		/// <param name="sortDirection">The direction to sort in.</param>
		public DynamicComparer(string propertyName, ListSortDirection sortDirection = ListSortDirection.Ascending)
		{
			this._propertyName = propertyName;
			this.sortDirection = sortDirection;
		}

		/// <summary>
		/// Compare method for use with the <see cref="List{T}"/>.Sort method.
		/// </summary>
		/// <param name="x">The first property.</param>
		/// <param name="y">The second property.</param>
		/// <returns>
		/// An integer that indicates the relative values of the items, with 0 meaning the values are equal.
		/// </returns>
		public int Compare(DynamicProperty x, DynamicProperty y)
		{
			// Only x is checked for the field. A blank field name or a null record counts as
			// equal, so the order is left as the sort decides.
			if (string.IsNullOrEmpty(this._propertyName) || x == null || y == null || !x.ContainsProperty(this._propertyName))
			{
				return 0;
			}

			try
			{
				object _x = x[_propertyName];
				object _y = y[_propertyName];

				// Empty values are treated as null so that they compare the same way as missing values.
				if (_x != null && string.IsNullOrEmpty(_x.ToString())) { _x = null; }
				if (_y != null && string.IsNullOrEmpty(_y.ToString())) { _y = null; }

				// This uses the IComparable of the left value, so two values of different types
				// can throw ArgumentException, which the catch below turns into a warning.
				int result = Comparer<object>.Default.Compare(_x, _y);
				// Null sorts before any value, so empty and missing values come first when
				// ascending and last when descending, because the sign is flipped.
				return sortDirection == ListSortDirection.Ascending ? result : result * -1;
			}
			catch (Exception e)
			{
				Log.Warning("{0}.{1}() had occurred: {2}",
					this.GetType().Name,
					MethodBase.GetCurrentMethod().Name,
					e.Message);
				// Returning 0 lets the sort finish instead of failing on one bad pair.
				return 0;
			}
		}
	}
}
