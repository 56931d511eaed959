/*
 * Groups report rows by the value in one column and orders the resulting nodes by that column's
 * sort order. GroupData sends each row through GetData. GetData reads the cell at DataIndex. When
 * the column is a field column, the cell holds a date and a rounding is set, it rounds the date
 * with TypeUtil.RoundDate, so rows in the same day, week, month, quarter or year share one key.
 * LINQ GroupBy keeps the groups in the order their keys first appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Common.PCL.Report
{
    public class ColumnGroup
    {
        private readonly int _dataIndex;
        private ReportColumn _field;

        public GroupType GroupType { get; set; }

        public IEnumerable<IGrouping<object, IList<object>>> GroupData(IEnumerable<IList<object>> data)
        {
            return GroupDataRecords(data);
        }

        public ColumnGroup(ReportColumn field, int dataIndex)
        {
            _field = field;
            _dataIndex=dataIndex;
        }

        public ReportColumn Field => _field;

        /// <summary>
        /// The None check has to come before the call because RoundDate throws for None. Non-date
        /// cells and non-field columns come back unchanged.
        /// </summary>
        public object GetData(IList<object> row)
        {
            var data = row[DataIndex];

            if (Field.Column is FieldColumn fieldColumn && data is DateTime)
            {
                var rounding = fieldColumn.Field.DataRounding;
                if (rounding != DataRoundingType.None)
                {
                    var dt = (DateTime) data;
                    dt = TypeUtil.RoundDate(rounding, dt);
                    return dt;
                }
            }

            return data;
        }

        protected IEnumerable<IGrouping<object, IList<object>>> GroupDataRecords(IEnumerable<IList<object>> data)
        {
            return data.GroupBy(GetData);
        }


        public override string ToString()
        {
            return Field.Name;
        }
        
        public string ColumnName => Field.Name;

        public int DataIndex => _dataIndex;

        /// <summary>
        /// Sorts by each node's Data with the default object comparer. SortOrder.None keeps
        /// collection order, and any other enum value throws.
        /// </summary>
        public IEnumerable<Node> Order(NodeCollection<Node> nodes)
        {
            switch (Field.SortOrder)
            {
                case SortOrder.Ascending:
                    return nodes.OrderBy(node => node.Data);
                case SortOrder.Descending:
                    return nodes.OrderByDescending(node => node.Data);
                case SortOrder.None:
                    return nodes;
            }

            throw new ArgumentOutOfRangeException();
        }
    }
}
