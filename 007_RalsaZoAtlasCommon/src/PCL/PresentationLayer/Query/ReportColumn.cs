/*
 * Wraps a query Column with report display settings: visibility, totals, grand total, format
 * string, lookup location and context dataviews. Name, SortOrder and Label read and write straight
 * through to the wrapped Column, so edits here change that Column. ReplaceColumn swaps which
 * Column they reach. Instances come only from CreateReportColumn, because the constructor is
 * private.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Versioning;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query
{
    [DataContract(
        IsReference = true,
        Namespace = "http://www.uploader.example/JetUploader10")]
    public class ReportColumn
    {
        public static ReportColumn CreateReportColumn(Column column)
        {
            return new ReportColumn(column);
        }

        /// <summary>
        /// Not itself a DataMember; its value is serialized through the TotalAggregation property
        /// and starts as None for new instances.
        /// </summary>
        private Aggregation _totalAggregation = Aggregation.None;

        [DataMember]
        private bool _isVisible = true;

        [DataMember]
        private Column _column;

        [DataMember]
        private List<Dataview> _contextQueries;

        private ReportColumn(Column column)
        {
            _column = column;
        }



        public override string ToString()
        {
            return Label;
        }

        public Column Column
        {
            get { return _column; }
        }

        public string Name
        {
            get { return Column.Name; }
            set { Column.Name = value; }
        }

        public SortOrder SortOrder
        {
            get { return Column.SortOrder; }
            set { Column.SortOrder = value; }
        }
        
        public string Label
        {
            get { return Column.Label; }
            set { Column.Label = value; }
        }

        [DataMember]
        public Aggregation TotalAggregation
        {
            get { return _totalAggregation; }
            set { _totalAggregation = value; }
        }
        
        [DataMember]
        public bool ShowMatrixTotalColumn { get; set; }

        [DataMember]
        public bool ShowMatrixTotalRow { get; set; }

        /// <summary>
        /// Nullable, so a missing serialized value leaves it null, and ShowGrandTotal reports null
        /// as true.
        /// </summary>
        [DataMember]
        private bool? _showGrandTotal;

        public bool ShowGrandTotal
        {
            get { return _showGrandTotal != null ? (bool)_showGrandTotal : true; }
            set { _showGrandTotal = value; }
        }

        private string _formatString;

        [DataMember]
        public string FormatString
        {
            // On the first read of a null value it stores an empty string in the field.
            // LookupReturnLocation differs: it returns empty without storing it.
            get { return _formatString != null ? _formatString : (_formatString = String.Empty); }
            set { _formatString = value; }
        }

        public List<Dataview> ContextQueries
        {
            // Created on demand because deserialization can leave the field null.
            get { return _contextQueries ?? (_contextQueries = new List<Dataview>()); }
            set { _contextQueries = value; }
        }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
            }
        }

        private string _lookupReturnLocation;
        [DataMember]
        public string LookupReturnLocation
        {
            get { return _lookupReturnLocation ?? String.Empty; }
            set { _lookupReturnLocation = value; }
        }

        /// <summary>
        /// Name, SortOrder and Label then act on the new Column, while the other settings of this
        /// ReportColumn stay as they are.
        /// </summary>
        public void ReplaceColumn(Column newColumn)
        {
            _column = newColumn;
        }
    }
}
