using System.ComponentModel;
using System.Windows.Forms;

namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// State of a virtual grid: the property descriptors of the bound item type and the current
    /// sort order.
    /// </summary>
    public class BcControlData
    {
        public PropertyDescriptorCollection PropertyItems { get; set; }

        public SortOrder SortOrder { get; set; }

        public BcControlData()
        {
            SortOrder = SortOrder.None;
        }
    }
}
