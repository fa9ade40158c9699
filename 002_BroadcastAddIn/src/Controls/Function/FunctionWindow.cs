/*
 * Lists three internal function window kinds, numbered zero to two by default.
 */
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;

using Broadcast.AddIn.Common;

namespace Broadcast.AddIn.Controls.Function
{
    internal enum FunctionWindow
    {
        BC,
        BCS,
        BCH,
    }
}
