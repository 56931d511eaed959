/*
 * These classes hold the per-field settings that the query wizard's view models bind to, and they
 * give the wizard a way to copy those settings. DataFieldProperties and StyleFieldProperties hold
 * the data and display settings of a field, and each setter raises a property-change notification
 * through ViewModelBase.Set. Two setters also change a second property, so the order in which
 * values are assigned can change the result. LinkField ties a field to its query and works out
 * that query's position through a delegate supplied by the caller. DuplicateLookup pairs data
 * sources with data sources and fields with fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query.Presentation;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    /// <summary>
    /// Both dictionaries look up keys with the key types' own Equals and GetHashCode, so a
    /// duplicate key makes Add throw.
    /// </summary>
    public class DuplicateLookup
    {
        public DuplicateLookup()
        {
            DsLookup = new Dictionary<NewDataSource, NewDataSource>();
            FieldsLookup = new Dictionary<FieldVM, FieldVM>();
        }

        public Dictionary<NewDataSource, NewDataSource> DsLookup { get; set; }
        public Dictionary<FieldVM, FieldVM> FieldsLookup { get; set; }
    }

    public class DataFieldProperties : ViewModelBase
    {
        private SortOrder _sortOrder = SortOrder.None;
        private Aggregation _aggregation = Aggregation.None;
        private DataRoundingType _dateRounding = DataRoundingType.None;
        private bool _isInvert;

        public Aggregation Aggregation { get => _aggregation; set => Set(() => Aggregation, ref _aggregation, value); }
        public SortOrder SortOrder { get => _sortOrder; set => Set(() => SortOrder, ref _sortOrder, value); }
        public DataRoundingType DateRounding { get => _dateRounding; set => Set(() => DateRounding, ref _dateRounding, value); }

        public bool IsInvert
        {
            get { return _isInvert; }
            set
            {
                Set(() => IsInvert, ref _isInvert, value);
            }
        }

        /// <summary>
        /// The copy is a new instance, so listeners on the original get no events from it and edits
        /// to one leave the other unchanged.
        /// </summary>
        public DataFieldProperties Duplicate()
        {
            return new DataFieldProperties()
            {
                Aggregation = Aggregation,
                SortOrder = SortOrder,
                DateRounding = DateRounding,
                IsInvert = IsInvert
            };
        }
    }

    public class StyleFieldProperties : ViewModelBase
    {
        private string _format;
        private bool _isVisible = true;
        private bool _wasVisible = true;
        private readonly ObservableCollection2<NewReportGroupTotal> _groupTotals = new ObservableCollection2<NewReportGroupTotal>();
        private Aggregation _totalAggregation = Aggregation.None;
        private bool _isMatrixTotalRow;
        private bool _isMatrixTotalColumn;
        private string _lookupReturnLocation;
        private bool _isShowGrandTotal;
        private bool _isLookupReturnColumn;

        public string Format { get => _format; set => Set(() => Format, ref _format, value); }
        public ObservableCollection2<NewReportGroupTotal> GroupTotals { get { return _groupTotals; } }
        public Aggregation TotalAggregation { get => _totalAggregation; set => Set(() => TotalAggregation, ref _totalAggregation, value); }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // WasVisible is only ever set to true here. Hiding a field leaves WasVisible as it
                // was, so after true and then false, WasVisible stays true.
                Set(() => IsVisible, ref _isVisible, value);
                if (value)
                    WasVisible = true;
            }
        }
        public bool WasVisible { get => _wasVisible; set => Set(() => WasVisible, ref _wasVisible, value); }
        public bool IsMatrixTotalRow
        {
            get { return _isMatrixTotalRow; }
            set
            {
                // Set returns true only when the stored value actually changes. Setting true twice
                // therefore resets TotalAggregation to Sum only once, and a later change the user
                // makes to TotalAggregation survives the repeated assignment.
                if (Set(() => IsMatrixTotalRow, ref _isMatrixTotalRow, value))
                {
                    if (value)
                        TotalAggregation = Aggregation.Sum;
                    else
                        TotalAggregation = Aggregation.None;
                }
            }
        }
        public bool IsMatrixTotalColumn
        {
            get { return _isMatrixTotalColumn; }
            set
            {
                Set(() => IsMatrixTotalColumn, ref _isMatrixTotalColumn, value);
            }
        }
        public bool IsShowGrandTotal
        {
            get { return _isShowGrandTotal; }
            set
            {
                Set(() => IsShowGrandTotal, ref _isShowGrandTotal, value);
            }
        }

        public string LookupReturnLocation
        {
            get { return _lookupReturnLocation; }
            set
            {
                Set(() => LookupReturnLocation, ref _lookupReturnLocation, value);
            }
        }

        public bool IsLookupReturnColumn
        {
            get { return _isLookupReturnColumn; }
            set
            {
                Set(() =>IsLookupReturnColumn, ref _isLookupReturnColumn, value);
            }
        }

        /// <summary>
        /// The initializer assigns through the setters in the order written, so each assignment
        /// raises notifications and applies the setters' side effects. IsMatrixTotalRow comes before
        /// TotalAggregation, so its reset to Sum does not replace the copied aggregation.
        /// Properties that are not listed keep their defaults on the copy: the copy's GroupTotals
        /// starts empty and its two flags start false.
        /// </summary>
        public StyleFieldProperties Duplicate()
        {
            return new StyleFieldProperties()
            {
                Format = Format,
                IsVisible = IsVisible,
                IsMatrixTotalRow = IsMatrixTotalRow,
                TotalAggregation = TotalAggregation,
                IsMatrixTotalColumn = IsMatrixTotalColumn,
                LookupReturnLocation = LookupReturnLocation
            };
        }
    }

    public class LinkField
    {
        /// <summary>
        /// Name and Label are read from the field once, at construction, and do not follow later
        /// changes to it. A null field leaves both null.
        /// </summary>
        public LinkField(ServerQueryVM serverQueryVm, FieldVM fieldVm, Func<ServerQueryVM,int> getSourceIndex)
        {
            ServerQueryVm = serverQueryVm;
            FieldVm = fieldVm;
            GetSourceIndex = getSourceIndex;
            if (FieldVm != null)
            {
                Name = FieldVm.Name;
                Label = FieldVm.DisplayLabel;
            }
        }

        public ServerQueryVM ServerQueryVm { get; set; }
        public FieldVM FieldVm { get; set; }
        public Func<ServerQueryVM,int> GetSourceIndex { get; set; }

        public string Name { get; set; }
        public string Label { get; set; }

        /// <summary>
        /// The index is worked out again on every read by calling the supplied delegate, so it
        /// needs a non-null GetSourceIndex and reflects the query's current position.
        /// </summary>
        public int SourceQueryIndex { get { return GetSourceIndex.Invoke(ServerQueryVm); } }

        public bool IsEqual(LinkField other)
        {
            if (other == null)
            {
                return false;
            }
            // Equality is decided only by the query, compared with ==, and by the field, compared
            // with FieldVM.IsEqual. Name and Label are ignored. The other link's FieldVm must not
            // be null, because IsEqual is called on it.
            return other.ServerQueryVm == ServerQueryVm && other.FieldVm.IsEqual(FieldVm);
        }
    }
}
