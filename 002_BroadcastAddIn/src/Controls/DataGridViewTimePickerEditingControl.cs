/*
 * Hosts a DateTimePicker as the grid's in-place editor. The grid reads back the picker's formatted
 * text, and cell styles set its colors. Arrow and Home/End keys stay with the picker, and the
 * first value change of an edit marks the current cell dirty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Broadcast.AddIn.Controls
{
	public class DataGridViewTimePickerEditingControl : DateTimePicker, IDataGridViewEditingControl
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
				if (value == null)
				{
					return;
				}
				this.Text = value.ToString();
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

		public DataGridViewTimePickerEditingControl()
		{
			this.TabStop = false;
			this.Format = DateTimePickerFormat.Custom;
			// Same pattern as the cell's TimeFormat, so the text handed back to the grid parses
			// again when the cell is redrawn.
			base.CustomFormat = "yyyy-MM-dd HH:mm:ss.fff";
			base.ShowUpDown = true;
		}

		public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
		{
			Color foreColor;
			this.Font = dataGridViewCellStyle.Font;
			// A translucent back color is made opaque, for the editing panel too; for example,
			// white at alpha 128 becomes white at alpha 255.
			if (dataGridViewCellStyle.BackColor.A != 255)
			{
				foreColor = Color.FromArgb(255, dataGridViewCellStyle.BackColor);
				this.BackColor = foreColor;
				this.EditingControlDataGridView.EditingPanel.BackColor = foreColor;
			}
			else
			{
				this.BackColor = dataGridViewCellStyle.BackColor;
			}
			this.ForeColor = dataGridViewCellStyle.ForeColor;
		}

		public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
		{
			// Masks off Shift, Ctrl and Alt, so the arrow and Home/End checks also match modified
			// keys.
			Keys keys = keyData & Keys.KeyCode;
			switch (keys)
			{
				case Keys.End:
				case Keys.Home:
				case Keys.Left:
				case Keys.Up:
				case Keys.Right:
				case Keys.Down:
				{
					if (this.Visible)
					{
						return true;
					}
					break;
				}
			}
			return !dataGridViewWantsInputKey;
		}

		public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
		{
			return this.Text;
		}

		public void PrepareEditingControlForEdit(bool selectAll)
		{
		}

		protected override void OnValueChanged(EventArgs e)
		{
			base.OnValueChanged(e);
			if (this.Visible)
			{
				this.DataGridViewValueChanged();
			}
		}

		private void DataGridViewValueChanged()
		{
			// The flag stays set until the grid clears it, so only the first change of an edit
			// notifies the grid.
			if (this.EditingControlValueChanged)
			{
				return;
			}
			this.EditingControlValueChanged = true;
			this.EditingControlDataGridView.NotifyCurrentCellDirty(true);
		}
	}
}
