using Excel = Microsoft.Office.Interop.Excel;

namespace Broadcast.AddIn
{
    public delegate void RemovingEventHandler(object sender, RemovingEventArgs e);

    /// <summary>
    /// Work done on one range by XLApp when it walks the cells of a workbook.
    /// </summary>
    public delegate void UpdateCallback(Excel.Range range);
}
