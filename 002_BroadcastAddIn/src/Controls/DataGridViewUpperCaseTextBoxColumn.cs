/*
 * Column whose cells are created from an uppercase-cell template, so they edit through that cell's
 * control.
 */
using System.Windows.Forms;

namespace Broadcast.AddIn.Controls
{
    public class DataGridViewUpperCaseTextBoxColumn : DataGridViewTextBoxColumn
    {
        public DataGridViewUpperCaseTextBoxColumn()
            : base()
        {
            CellTemplate = new DataGridViewUpperCaseTextBoxCell();
        }
    }
}
