/*
 * DataGridView cell text editor that turns letters entered during editing into upper case.
 */
using System.Windows.Forms;

namespace Broadcast.AddIn.Controls
{
    public class DataGridViewUpperCaseTextBoxEditingControl : DataGridViewTextBoxEditingControl
    {
        public DataGridViewUpperCaseTextBoxEditingControl()
        {
            this.CharacterCasing = CharacterCasing.Upper;
        }
    }
}
