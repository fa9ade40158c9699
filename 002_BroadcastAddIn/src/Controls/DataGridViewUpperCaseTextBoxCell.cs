/*
 * Makes grid cells edit through DataGridViewUpperCaseTextBoxEditingControl, because the grid hosts
 * whatever editor type EditType returns.
 */
using System;
using System.Windows.Forms;

namespace Broadcast.AddIn.Controls
{
    public class DataGridViewUpperCaseTextBoxCell : DataGridViewTextBoxCell
    {
        public override Type EditType
        {
            get { return typeof(DataGridViewUpperCaseTextBoxEditingControl); }
        }

        public DataGridViewUpperCaseTextBoxCell()
            : base()
        {
        }
    }
}
