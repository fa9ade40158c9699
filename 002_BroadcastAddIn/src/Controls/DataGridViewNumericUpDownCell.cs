/*
 * When editing starts, the cell hands the grid a NumericUpDown editor, copies the column's limits
 * into it and sets its value from the cell text, clamped into range.
 */
using System;
using System.Windows.Forms;

namespace Broadcast.AddIn.Controls
{
	public class DataGridViewNumericUpDownCell : DataGridViewTextBoxCell
	{
		public override Type EditType
		{
			get
			{
				return typeof(DataGridViewNumericUpDownEditingControl);
			}
		}

		public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
		{
			base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
			NumericUpDown control = base.DataGridView.EditingControl as NumericUpDown;
			if (control == null)
			{
				return;
			}
			// The limits come from the owning column; the value is clamped into them.
			if (OwningColumn is DataGridViewNumericUpDownColumn column)
			{
				control.Minimum = column.Minimum;
				control.Maximum = column.Maximum;
				control.Increment = column.Increment;
				control.DecimalPlaces = column.DecimalPlaces;
			}
			decimal value;
			if (initialFormattedValue == null || !decimal.TryParse(initialFormattedValue.ToString(), out value))
			{
				value = control.Minimum;
			}
			// The limits are set before Value because NumericUpDown rejects a value outside them.
			// For example, the text "250" in a 0 to 100 column gives 100, and null or unparsable
			// text gives Minimum.
			control.Value = Math.Min(control.Maximum, Math.Max(control.Minimum, value));
		}
	}
}
