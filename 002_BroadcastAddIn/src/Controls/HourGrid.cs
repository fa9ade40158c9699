/*
 * Builds a grid with start and end time pickers: InitializeComponent creates five columns, binds
 * the time columns to StartTime and EndTime, and adds them as group type, name, start, until,
 * delete.
 */
using System;
using System.Windows.Forms;

namespace Broadcast.AddIn.Controls
{
    public class HourGrid : DataGridViewBase
    {
        private DataGridViewTimePickerColumn StartTimeColumn;

        /// <summary>
        /// Adds no columns. InitializeComponent must be called afterwards, and each call adds
        /// another full set.
        /// </summary>
        public HourGrid()
        {
        }

        public void InitializeComponent()
        {
            GroupTypeColumn = BcLinkGridUtils.CreateGroupTypeColumn();
            DataGridViewTextBoxColumn NameColumn = BcLinkGridUtils.CreateNameColumn();
            StartTimeColumn = CreateStartTimeColumn();
            EndTimeColumn = CreateEndTimeColumn();
            DeleteColumn = BcLinkGridUtils.CreateDeleteColumn();

            this.Columns.AddRange( new DataGridViewColumn[]
            {
                GroupTypeColumn,
                NameColumn,
                StartTimeColumn,
                EndTimeColumn,
                DeleteColumn
            } );
        }

        private DataGridViewTimePickerColumn CreateStartTimeColumn()
        {
            DataGridViewTimePickerColumn newColumn = new DataGridViewTimePickerColumn();

            newColumn.HeaderText = "Start Time";
            newColumn.Width = 55;
            newColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            newColumn.DataPropertyName = "StartTime";
            // DateTime.Now is read once here, so a cleared cell writes back the column's creation
            // time rather than the edit time.
            newColumn.DefaultCellStyle.DataSourceNullValue = DateTime.Now;

            return newColumn;
        }

        private DataGridViewTimePickerColumn CreateEndTimeColumn()
        {
            DataGridViewTimePickerColumn newColumn = new DataGridViewTimePickerColumn();

            newColumn.HeaderText = "Until Time";
            newColumn.Width = 55;
            newColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            newColumn.DataPropertyName = "EndTime";
            newColumn.DefaultCellStyle.DataSourceNullValue = DateTime.Now;

            return newColumn;
        }
    }
}
