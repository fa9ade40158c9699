/*
 * A NumericUpDown that serves as the grid's editing control: the grid sets its value through
 * EditingControlFormattedValue and reads it back as fixed-point text with DecimalPlaces digits,
 * and a value change tells the grid once per edit that the cell is dirty.
 */
using System;
using System.Windows.Forms;

namespace Broadcast.AddIn.Controls
{
	public class DataGridViewNumericUpDownEditingControl : NumericUpDown, IDataGridViewEditingControl
	{
		public DataGridView EditingControlDataGridView
		{
			get;
			set;
		}

		public object EditingControlFormattedValue
		{
			get
			{
				return this.GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Formatting);
			}
			set
			{
				decimal result;
				if (value != null && decimal.TryParse(value.ToString(), out result))
				{
					// Text that does not parse is ignored and the old value is kept. A number
					// outside the limits is clamped, so 150 with Maximum 100 becomes 100.
					this.Value = Math.Min(this.Maximum, Math.Max(this.Minimum, result));
				}
			}
		}

		public int EditingControlRowIndex
		{
			get;
			set;
		}

		public bool EditingControlValueChanged
		{
			get;
			set;
		}

		public Cursor EditingPanelCursor
		{
			get
			{
				return base.Cursor;
			}
		}

		public bool RepositionEditingControlOnValueChange
		{
			get
			{
				return false;
			}
		}

		public DataGridViewNumericUpDownEditingControl()
		{
			this.TabStop = false;
		}

		public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
		{
			this.Font = dataGridViewCellStyle.Font;
			this.ForeColor = dataGridViewCellStyle.ForeColor;
			this.BackColor = dataGridViewCellStyle.BackColor;
			this.TextAlign = HorizontalAlignment.Right;
		}

		public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
		{
			// Arrow, Home and End keys stay with the up-down for stepping and moving in the text;
			// any other key goes to the grid whenever the grid wants it.
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
				case Keys.Home:
				case Keys.End:
					return true;
			}
			return !dataGridViewWantsInputKey;
		}

		public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
		{
			// For example, Value 3.5 with DecimalPlaces 2 gives "3.50", formatted in the current
			// culture.
			return this.Value.ToString("F" + this.DecimalPlaces);
		}

		public void PrepareEditingControlForEdit(bool selectAll)
		{
			if (selectAll)
			{
				this.Select(0, this.Text.Length);
			}
		}

		protected override void OnValueChanged(EventArgs e)
		{
			base.OnValueChanged(e);
			// Reported once per edit; the grid clears the flag when the edit is committed.
			if (this.EditingControlDataGridView != null && !this.EditingControlValueChanged)
			{
				this.EditingControlValueChanged = true;
				this.EditingControlDataGridView.NotifyCurrentCellDirty(true);
			}
		}
	}
}
