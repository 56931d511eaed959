/*
 * Describes one table column: name, label, data type, visibility, format, style, total
 * aggregation, sort order, the bound report column, and flags marking sparkline or hyperlink data.
 */
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class TableColumn
    {
        /// <summary>
        /// Sets only the three identifying strings. IsVisible and the other flags start false, and
        /// the other references start null.
        /// </summary>
        public TableColumn(string name, string label, string dataType)
        {
            Name = name;
            Label = label;
            DataType = dataType;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public string DataType { get; set; }

        [DataMember]
        public bool IsVisible { get; set; }

        [DataMember]
        public string FormatString { get; set; }

        [DataMember]
        public TableColumnStyle ColumnStyle { get; set; }

        [DataMember]
        public Aggregation TotalAggregation { get; set; }

        /// <summary>
        /// Columns built with new start unsorted.
        /// </summary>
        private SortOrder _sortOrder = SortOrder.None;
        [DataMember]
        public SortOrder SortOrder
        {
            get => _sortOrder;
            set => _sortOrder = value;
        }

        [DataMember]
        public ReportColumn ColumnBinding { get; set; }

        [DataMember]
        public bool IsSparklineData { get; set; }

        [DataMember]
        public bool IsHyperlinkData { get; set; }
    }
}
