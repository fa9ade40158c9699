/*
 * Grid column whose template cell is the timestamp picker cell, cloned for each row.
 */
using System.Windows.Forms;

namespace Broadcast.AddIn.Controls
{
	public class DataGridViewTimePickerColumn : DataGridViewColumn
	{
		public DataGridViewTimePickerColumn() : base(new DataGridViewTimePickerCell())
		{
		}
	}
}
