/*
 * Paints a button cell with the trash resource image drawn over it, and removes the cell's row
 * from its grid when clicked. Paint lets the base class draw the button, then adds the icon on
 * top. OnClick ignores header clicks, cells that belong to no grid, and the new-row placeholder.
 */
using System.Windows.Forms;
using Broadcast.AddIn.Properties;
using System.Drawing;
using System.Security;
using Broadcast.AddIn.Integration;
using Broadcast.AddIn.Converter;
using Broadcast.AddIn.Configuration;
using Broadcast.AddIn.Entities;
using Broadcast.AddIn.Caching;

namespace Broadcast.AddIn.Controls
{
    #region Class DataGridViewButtonDeleteCell

    public class DataGridViewButtonDeleteCell : DataGridViewButtonCell
    {
        #region Methods

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates elementState,
            object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            // If this is null, the plain button is still painted but no icon is drawn.
            var icon = Resources.trash;
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, elementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle,
                paintParts);
            // The box is a fixed 16x16 placed from the cell's top-left corner, so a cell at
            // (40,100) gets its icon at (41,102) whatever the cell size.
            Rectangle position = new Rectangle(cellBounds.Left + 1, cellBounds.Top + 2, 16, 16);

            if (icon == null)
            {
                return;
            }
            // This runs after base.Paint so the icon sits on the button face instead of being
            // painted over.
            graphics.DrawImage(icon as Image, position);
            // The resource gives a new bitmap on each read, so it is released after drawing.
            icon.Dispose();

        }

        protected override void OnClick(DataGridViewCellEventArgs e)
        {
            base.OnClick(e);

            // A negative index means a header cell, and indexing Rows with it would throw.
            if (e.RowIndex < 0)
            {
                return;
            }

            if (this.DataGridView == null)
            {
                return;
            }

            // RemoveAt throws for the uncommitted new row, so clicks on it are ignored.
            if (this.DataGridView.Rows[e.RowIndex].IsNewRow == true)
            {
                return;
            }

            this.DataGridView.Rows.RemoveAt(e.RowIndex);
        }

        #endregion

    }

    #endregion

}
