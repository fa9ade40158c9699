/*
 * A virtual-mode grid that stores no cell values and reads each one on demand from an
 * IBindingList. Assigning DataSource unhooks the old list, clears existing rows after the first
 * assignment, hooks ListChanged on the new list, caches the property descriptors of its item type,
 * shows the list's current sort as a header glyph and sets RowCount. Later list events adjust
 * RowCount or repaint rows and cells, and OnCellValueNeeded maps each column's DataPropertyName to
 * a cached descriptor to read the value. Header clicks re-sort the list, and Ctrl+C copies text
 * from rows whose items implement IClipboardData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Windows.Forms;

using Broadcast.AddIn.Controls;
using Broadcast.AddIn.Controls.Function.Assistants;
using Broadcast.AddIn.Interfaces;

namespace Broadcast.AddIn.Controls
{
	public class DataGridVirtual : DataGridViewBase
	{
		private IBindingList _dataSourceVirtual;
		/// <summary>
		/// The field is assigned between unhooking and hooking because AssignListChanged reads
		/// _dataSourceVirtual through GetPropertyItemCollection; if it ran before the assignment,
		/// the descriptors would come from the old list.
		/// </summary>
		public virtual IBindingList DataSource
		{
			get
			{
				return _dataSourceVirtual;
			}
			set
			{
				UnAssignListChanged(_dataSourceVirtual);
				_dataSourceVirtual = value;
				AssignListChanged(_dataSourceVirtual);
			}
		}

		public virtual DataGridViewColumn SortedColumn
		{
			get
			{
				return _sortedColumn;
			}
			protected set
			{
				_sortedColumn = value;
			}
		}

		public virtual SortOrder SortOrder
		{
			get
			{
				return BcControlData.SortOrder;
			}
			protected set
			{
				BcControlData.SortOrder = value;
			}
		}

		/// <summary>
		/// Holds the cached property descriptors used for cell lookup and sorting, and also stores
		/// the value behind the SortOrder property.
		/// </summary>
		private BcControlData BcControlData = new BcControlData();

		public DataGridVirtual()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, value: true);
			SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			EditMode = DataGridViewEditMode.EditProgrammatically;
			ClipboardCopyMode = DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
			ShowRowErrors = false;
			CausesValidation = false;
			RowHeadersVisible = false;
			RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			EnableHeadersVisualStyles = false;
			BorderStyle = BorderStyle.None;
			CellBorderStyle = DataGridViewCellBorderStyle.Single;
			RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
			ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
			// In virtual mode the grid raises CellValueNeeded for each visible cell, so RowCount
			// is the only row data the grid keeps.
			VirtualMode = true;
		}

		/// <summary>
		/// Returns null for a missing source or an out-of-range index, so callers can pass -1 (the
		/// header row) without checking.
		/// </summary>
		public object GetDataBoundItem(int rowIndex)
		{
			if (DataSource != null && rowIndex > -1 && rowIndex < DataSource.Count)
			{
				return DataSource[rowIndex];
			}
			return null;
		}

		/// <summary>
		/// Concatenates the IClipboardData text of each row in collection order, adding no
		/// separator between rows; rows whose item does not implement the interface are skipped,
		/// and an empty selection yields an empty string.
		/// </summary>
		public string GetData(bool allRows = false)
		{
			IEnumerable itemSource = allRows ? (IList)Rows : SelectedRows;
			if (!(itemSource is IList rows))
			{
				return string.Empty;
			}
			int rowIndex = 0;
			// Ten characters per row is only an initial capacity guess; the builder grows as
			// needed.
			StringBuilder stringBuilder = new StringBuilder(rows.Count * 10);
			for (int i = 0; i < rows.Count; i++)
			{
				DataGridViewRow dataGridViewRow = rows[i] as DataGridViewRow;
				if (dataGridViewRow != null)
				{
					rowIndex = dataGridViewRow.Index;
					if (rowIndex >= 0 && GetDataBoundItem(rowIndex) is IClipboardData clipboardData)
					{
						stringBuilder.Append(clipboardData.GetData());
					}
				}
			}
			return stringBuilder.ToString();
		}

		public void SetClipboardContent(bool allRows = false)
		{
			try
			{
				string data = GetData(allRows);
				// Empty text is skipped because Clipboard.SetText throws on an empty string; any
				// other clipboard failure is logged instead of propagated.
				if (!string.IsNullOrEmpty(data))
				{
					Clipboard.SetText(data);
				}
			}
			catch (Exception exception)
			{
				Log.Error(exception, false);
			}
		}

		protected virtual void OnListChanged(object sender, ListChangedEventArgs e)
		{
			// A null or empty list drops all rows and returns early, so the event's indexes are
			// never used against an empty list.
			if (_dataSourceVirtual == null || _dataSourceVirtual.Count <= 0)
			{
				Invalidate();
				if (RowCount > 0)
				{
					RowCount = 0;
				}
				return;
			}
			switch (e.ListChangedType)
			{
			case ListChangedType.Reset:
				// A reset can map every index to a different item, for example after ApplySort, so
				// the whole control is repainted.
				RowCount = _dataSourceVirtual.Count;
				Invalidate();
				break;
			case ListChangedType.ItemAdded:
				RowCount = _dataSourceVirtual.Count;
				break;
			case ListChangedType.ItemDeleted:
				RowCount = _dataSourceVirtual.Count;
				break;
			case ListChangedType.ItemMoved:
				// Both positions are repainted because each index now shows a different item.
				InvalidateRow(e.OldIndex);
				InvalidateRow(e.NewIndex);
				break;
			case ListChangedType.ItemChanged:
			{
				// Columns[text] matches the column's Name, not its DataPropertyName; for example,
				// a "Price" change refreshes one cell only if a column is named "Price", and
				// otherwise the whole row is repainted.
				if (e.PropertyDescriptor != null && !string.IsNullOrEmpty(e.PropertyDescriptor.Name))
				{
					string text = e.PropertyDescriptor.Name;
					DataGridViewColumn dataGridViewColumn = Columns[text];
					if (dataGridViewColumn != null)
					{
						UpdateCellValue(dataGridViewColumn.Index, e.NewIndex);
						break;
					}
				}
				InvalidateRow(e.NewIndex);
				break;
			}
			}
		}

		protected override void OnCellValueNeeded(DataGridViewCellValueEventArgs e)
		{
			base.OnCellValueNeeded(e);
			// RowCount can briefly exceed the list count, so the index is checked against the list
			// itself.
			if (_dataSourceVirtual == null || e.RowIndex == -1 || e.RowIndex >= _dataSourceVirtual.Count)
			{
				return;
			}
			object obj = _dataSourceVirtual[e.RowIndex];
			if (obj == null)
			{
				return;
			}
			string columnPropertyName = Columns[e.ColumnIndex].DataPropertyName;
			if (!string.IsNullOrEmpty(columnPropertyName) && BcControlData.PropertyItems != null)
			{
				// The indexer lookup is case-sensitive, whereas the header-click lookup ignores
				// case.
				PropertyDescriptor propertyDescriptor = BcControlData.PropertyItems[columnPropertyName];
				if (propertyDescriptor == null)
				{
					return;
				}
				object value = propertyDescriptor.GetValue(obj);
				if (Columns[e.ColumnIndex].DefaultCellStyle.FormatProvider is IFormatConverter)
				{
					IFormatConverter formatConverter = Columns[e.ColumnIndex].DefaultCellStyle.FormatProvider as IFormatConverter;
					// The converter instance belongs to the column style and is shared by all its
					// cells, so its grid, row and column are reset before every Convert call.
					formatConverter.DataGridView = this;
					formatConverter.RowIndex = e.RowIndex;
					formatConverter.ColumnIndex = e.ColumnIndex;
					e.Value = formatConverter.Convert(value);
				}
				else if (propertyDescriptor.Converter?.GetType() == typeof(CultureEnumConverter))
				{
					// CultureEnumConverter is the only converter applied; with any other
					// converter, the raw value is passed through for the grid's own formatting.
					e.Value = propertyDescriptor.Converter.ConvertTo(value, typeof(string));
				}
				else
				{
					e.Value = value;
				}
			}
		}

		protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e)
		{
			base.OnColumnHeaderMouseClick(e);
			// Clicking a header re-sorts only when the list already reports IsSorted and the
			// column's property exists on the item type.
			if (BcControlData.PropertyItems == null || _dataSourceVirtual == null || !_dataSourceVirtual.IsSorted)
			{
				return;
			}
			DataGridViewColumn dataGridViewColumn = Columns[e.ColumnIndex];
			string propertyName = dataGridViewColumn.DataPropertyName;
			PropertyDescriptor propertyDescriptor = BcControlData.PropertyItems.Find(propertyName, ignoreCase: true);
			if (propertyDescriptor == null)
			{
				return;
			}
			ListSortDirection direction = ListSortDirection.Ascending;
			SortOrder sortOrder = SortOrder.Ascending;
			// Toggles the sort: an Ascending glyph becomes Descending, and a None or Descending
			// glyph becomes Ascending.
			if (dataGridViewColumn.HeaderCell.SortGlyphDirection == SortOrder.Ascending)
			{
				direction = ListSortDirection.Descending;
				sortOrder = SortOrder.Descending;
			}
			dataGridViewColumn.HeaderCell.SortGlyphDirection = sortOrder;
			SortedColumn = dataGridViewColumn;
			SortOrder = sortOrder;
			_dataSourceVirtual.ApplySort(propertyDescriptor, direction);
			// Resets the sort glyph on every column except the clicked one.
			ClearSelectionOtherColumns(e.ColumnIndex);
			Invalidate();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Control && e.KeyCode == Keys.C && GetCellCount(DataGridViewElementStates.Selected) > 0)
			{
				SetClipboardContent(allRows: false);
			}
		}

		private void ClearSelectionOtherColumns(int ignoreColumn)
		{
			foreach (DataGridViewColumn column in Columns)
			{
				if (column.Index != ignoreColumn)
				{
					column.HeaderCell.SortGlyphDirection = SortOrder.None;
				}
			}
		}

		private void UnAssignListChanged(IBindingList dataSourceVirtual)
		{
			if (dataSourceVirtual != null)
			{
				dataSourceVirtual.ListChanged -= OnListChanged;
			}
			// The Initialized flag makes the first assignment skip clearing, and each later
			// assignment clears the rows left from the previous list.
			if (Rows.Count > 0 && Initialized)
			{
				Rows.Clear();
				RowCount = 0;
			}
			Initialized = true;
		}

		private void AssignListChanged(IBindingList dataSourceVirtual)
		{
			if (dataSourceVirtual != null)
			{
				dataSourceVirtual.ListChanged += OnListChanged;
				BcControlData.PropertyItems = GetPropertyItemCollection();
			}
			// This runs even for a null list, which CheckCollectionSorted ignores.
			CheckCollectionSorted(dataSourceVirtual);
			if (dataSourceVirtual != null && dataSourceVirtual.Count > 0)
			{
				RowCount = dataSourceVirtual.Count;
			}
		}

		private SortOrder GetSortOrder(ListSortDirection sortDirection)
		{
			// The Descending default is reached only for a value outside the enum.
			SortOrder result = SortOrder.Descending;
			switch (sortDirection)
			{
			case ListSortDirection.Ascending:
				result = SortOrder.Ascending;
				break;
			case ListSortDirection.Descending:
				result = SortOrder.Descending;
				break;
			}
			return result;
		}

		private DataGridViewColumn FindColumnByPropertyName(string propertyName)
		{
			if (string.IsNullOrEmpty(propertyName))
			{
				return null;
			}
			DataGridViewColumn dataGridViewColumn = null;
			foreach (DataGridViewColumn column in Columns)
			{
				// The comparison ignores case, and the first matching column wins.
				if (string.Equals(column.DataPropertyName, propertyName, StringComparison.OrdinalIgnoreCase))
				{
					return column;
				}
			}
			return dataGridViewColumn;
		}

		private void CheckCollectionSorted(IBindingList dataSourceVirtual)
		{
			if (dataSourceVirtual != null && dataSourceVirtual.IsSorted)
			{
				// An existing SortedColumn is kept, and the lookup from SortProperty runs only
				// when none is set.
				if (SortedColumn == null)
				{
					SortedColumn = FindColumnByPropertyName(dataSourceVirtual.SortProperty.Name);
				}
				SortOrder = GetSortOrder(dataSourceVirtual.SortDirection);
				if (SortedColumn != null)
				{
					SortedColumn.HeaderCell.SortGlyphDirection = SortOrder;
				}
			}
		}

		private PropertyDescriptorCollection GetPropertyItemCollection()
		{
			if (_dataSourceVirtual == null)
			{
				return null;
			}
			// The item type is resolved from the list, so the descriptors describe its items and
			// not the list itself.
			Type type = ListBindingHelper.GetListItemType(_dataSourceVirtual);
			return TypeDescriptor.GetProperties(type);
		}
	}
}
