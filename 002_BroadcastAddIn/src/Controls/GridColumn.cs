namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// Keys of the column header texts that TextGroup.ColumnHeaderText gives.
    /// </summary>
    public enum GridColumn
    {
        SHARED_ADDRESS,
        CONVERTER_FORMULA,
    }
}
