/*
 * Describes a report grouping: the header columns it groups on, and a show-total flag per column,
 * where each GroupColumnTotal pairs one ReportColumn with that flag. Both lists are created on
 * demand because deserialization can leave the fields null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query
{
    [DataContract(Namespace = "http://www.uploader.example/JetUploader10",
        IsReference = true)]
    public class ReportGroup
    
    {
        [DataMember]
        private List<ReportColumn> _headerColumns = new List<ReportColumn>();

        [DataMember]
        private List<GroupColumnTotal> _columnTotals;

        public List<ReportColumn> HeaderColumns
        {
            // Has no setter, so callers change the header columns by editing the returned list.
            get { return _headerColumns ?? (_headerColumns = new List<ReportColumn>()); }
        }

        public List<GroupColumnTotal> ColumnTotals
        {
            get
            { return _columnTotals ?? (_columnTotals = new List<GroupColumnTotal>()); }
            set { _columnTotals = value; }
        }
    }

    [DataContract(IsReference = true,
        Namespace = "http://www.uploader.example/JetUploader10")]
    public class GroupColumnTotal
    {
        [DataMember]
        public bool IsShowTotal { get; set; }

        [DataMember]
        public ReportColumn Column { get; set; }

        public GroupColumnTotal(ReportColumn column)
        {
            Column = column;
        }
    }
}
