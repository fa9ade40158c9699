/*
 * Names converter wizard steps, numbered from zero in declared order, with Finish and Error last.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Broadcast.AddIn.Common;

namespace Broadcast.AddIn.Controls
{
    public enum WizardConverterStep
    {
        Start,
        Backup,
        Progress,
        UnConvertedCells,

        Finish,
        Error,
    }
}
