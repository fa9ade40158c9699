namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// Keys of the context menu texts that TextGroup.MenuItemText gives. Declared in this namespace
    /// so that it wins over System.Windows.Forms.MenuItem in the grids.
    /// </summary>
    public enum MenuItem
    {
        COPY_TO_EXCEL,
        COPY_TO_EXCEL_ALL,
    }
}
