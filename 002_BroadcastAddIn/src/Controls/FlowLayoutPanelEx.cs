/*
 * Subclasses the flow layout panel so the Windows Forms designer treats it as a plain control, not
 * a container for child controls.
 */
using Microsoft.Office.Interop.Excel;
using System.ComponentModel;
using System.Windows.Forms;
using HostApplication = Microsoft.Office.Interop.Excel.Application;

namespace Broadcast.AddIn.Controls
{
    [Designer(typeof(System.Windows.Forms.Design.ControlDesigner))]
    public class FlowLayoutPanelEx : System.Windows.Forms.FlowLayoutPanel
    {
        public FlowLayoutPanelEx()
        {
        }
    }
}
