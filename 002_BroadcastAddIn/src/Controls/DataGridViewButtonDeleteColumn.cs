/*
 * Supplies a grid column whose cells are delete buttons, so each row gets a button that removes
 * it.
 */
using System.Windows.Forms;
using Broadcast.AddIn.Integration;
using Broadcast.AddIn.Converter;
using Broadcast.AddIn.Configuration;
using System.Security;

namespace Broadcast.AddIn.Controls
{
    #region Class DataGridViewButtonDeleteColumn

    public class DataGridViewButtonDeleteColumn : DataGridViewButtonColumn
    {
        #region Methods

        public DataGridViewButtonDeleteColumn()
        {
            // The grid copies this template for each cell it creates in the column.
            this.CellTemplate = new DataGridViewButtonDeleteCell();
            this.Width = 20;
        }

        #endregion
    }

    #endregion
}
