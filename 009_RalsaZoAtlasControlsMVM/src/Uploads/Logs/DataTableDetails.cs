/*
 * A DataTable that overrides the row type and the row factory so that every row it creates is a
 * DataRowDetails. Each log row can then carry a list of detail lines next to its cell values, and
 * MessageType tags the table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalsaZo.Atlas.Controls.MVM.Uploads.Result;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Logs
{
    public class DataTableDetails : DataTable
    {
        protected override Type GetRowType()
        {
            return typeof(DataRowDetails);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new DataRowDetails(builder);
        }

        public bool HasData => Rows.Count > 0;

        public LogMessageType MessageType { get; set; }

        public DataTableDetails() : base() { }

    }

    public class DataRowDetails : DataRow
    {
        protected internal DataRowDetails(DataRowBuilder builder) : base(builder)
        {

        }

        public List<string> Details { get; set; }
    }
}
