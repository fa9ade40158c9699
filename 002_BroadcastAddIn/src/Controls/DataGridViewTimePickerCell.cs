/*
 * Shows a DataGridView cell's value as a millisecond-precision timestamp string and edits it with
 * a date-time picker. The value is parsed from its text both when it is drawn and when the picker
 * is seeded, and the current time is the fallback for null.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Broadcast.AddIn.Controls
{
	public class DataGridViewTimePickerCell : DataGridViewTextBoxCell
	{
		public static string TimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

		public override object DefaultNewRowValue
		{
			get
			{
				return DateTime.Now;
			}
		}

		public override Type EditType
		{
			get
			{
				return typeof(DataGridViewTimePickerEditingControl);
			}
		}

		public DataGridViewTimePickerCell()
		{
		}

		public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
		{
			base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
			object dataGridView = base.DataGridView.EditingControl as DateTimePicker;
			if (dataGridView == null)
			{
				return;
			}
			DateTime now = DateTime.Now;
			if (initialFormattedValue != null)
			{
				DateTime.TryParse(initialFormattedValue.ToString(), out now);
			}
			(dataGridView as DateTimePicker).Value = now;
		}

		protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
		{
			DateTime now = DateTime.Now;
			if (value != null)
			{
				// Null yields the current time. A failed parse leaves now as DateTime.MinValue, so
				// unreadable text displays as 0001-01-01 00:00:00.000.
				DateTime.TryParse(value.ToString(), out now);
			}
			return now.ToString(TimeFormat);
		}
	}
}
