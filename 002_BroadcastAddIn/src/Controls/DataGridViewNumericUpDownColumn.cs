using System.Windows.Forms;

namespace Broadcast.AddIn.Controls
{
	public class DataGridViewNumericUpDownColumn : DataGridViewColumn
	{
		/// <summary>
		/// Every new cell in this column is cloned from this template, so the limits set on the
		/// column are read by each cell when it starts editing.
		/// </summary>
		public DataGridViewNumericUpDownColumn() : base(new DataGridViewNumericUpDownCell())
		{
			Minimum = 0m;
			Maximum = 100m;
			Increment = 1m;
		}

		public decimal Minimum { get; set; }

		public decimal Maximum { get; set; }

		public decimal Increment { get; set; }

		public int DecimalPlaces { get; set; }

		public override object Clone()
		{
			DataGridViewNumericUpDownColumn column = (DataGridViewNumericUpDownColumn)base.Clone();
			column.Minimum = Minimum;
			column.Maximum = Maximum;
			column.Increment = Increment;
			column.DecimalPlaces = DecimalPlaces;
			return column;
		}
	}
}
