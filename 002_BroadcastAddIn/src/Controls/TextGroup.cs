/*
 * Maps grid columns and menu items to Portuguese display texts, and falls back to the enum name
 * for any value without a case.
 */
namespace Broadcast.AddIn.Controls
{
    /// <summary>
    /// Texts of the un-converted cells grid: its column headers and its context menu items.
    /// </summary>
    public static class TextGroup
    {
        public static string ColumnHeaderText(GridColumn column)
        {
            switch (column)
            {
                case GridColumn.SHARED_ADDRESS:
                    return "Célula";
                case GridColumn.CONVERTER_FORMULA:
                    return "Fórmula";
                // A column with no case here keeps its enum member name as its header, so a new
                // member shows unchanged until it is given a text.
                default:
                    return column.ToString();
            }
        }

        public static string MenuItemText(MenuItem item)
        {
            switch (item)
            {
                case MenuItem.COPY_TO_EXCEL:
                    return "Copiar selecionadas";
                case MenuItem.COPY_TO_EXCEL_ALL:
                    return "Copiar todas";
                default:
                    return item.ToString();
            }
        }
    }
}
