/*
 * One column of a table content block: name, label, data type, visibility, sparkline and hyperlink
 * flags, format string, total aggregation, sort order and style, converted to and from the stored
 * TableColumn. A new format string is accepted only after it successfully formats a sample value
 * of the column's type, and an accepted change is reported up the node tree wrapped in
 * ContainerContentChanged. Whenever a column style is assigned, it is linked back to this column
 * through LinkLogicalParent.
 */
using System;
using System.Diagnostics;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Projects.Messages;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents
{
    public class TableColumnViewModel : ViewModelNodeBase
    {
        public bool IsSparklineData { get; set; }

        public string Name { get; set; }

        public string Label { get; set; }

        public Type DataType { get; set; }

        public bool IsVisible { get; set; }

        public Atlas.Common.PCL.PresentationLayer.Query.ReportColumn ColumnBinding { get; set; }

        private string _formatString;

        public string FormatString
        {
            get
            {
                return _formatString ?? string.Empty;
            }
            
            set
            {
                // A value that fails the check is dropped silently and the old format stays; a
                // message goes out only when Set reports an actual change.
                if (IsValidFormatString(value))
                {
                    if (Set(() => FormatString, ref _formatString, value))
                    {
                        Handle(new ContainerContentChanged(new TableColumnFormatChanged(this)));
                    }
                }
            }
        }

        [DebuggerStepThrough]
        private bool IsValidFormatString(string format)
        {
            // The sample is the current time for DateTime columns and otherwise the value TypeUtil
            // gives for the column's data type, so DataType must be set before the format is.
            object value;

            if (DataType == typeof(DateTime))
            {
                value = DateTime.Now;
            }
            else
            {
                value = TypeUtil.GetDefaultValue(TypeUtil.DataType(DataType));
            }

            try
            {
                // A bare specifier is wrapped as a composite format, so "N2" becomes "{0:N2}" and
                // is applied to the sample; text that already holds a brace, such as "{0:N2} kg",
                // is used as it is.
                format = format.Contains("{") ? format : "{0:" + format + "}";
                string.Format(format, value);
                return true;
            }
            catch
            {
                // A null format throws at Contains and an invalid one throws in string.Format, so
                // both end up here and are rejected.
                return false;
            }
        }

        private bool _isSelected;
        private Aggregation _totalAggregation;
        private SortOrder _sortOrder = SortOrder.Ascending;
        private TableColumnStyleViewModel _columnStyle;

        public TableColumnViewModel(string name, string label, Type dataType)
        {
            Name = name;
            Label = label;
            DataType = dataType;

            // Every column starts with a default style, so ToModel can always call
            // ColumnStyle.ToModel.
            ColumnStyle = new TableColumnStyleViewModel();
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(() => IsSelected, ref _isSelected, value); }
        }

        public TableColumn ToModel()
        {
            return new TableColumn(Name, Label, DataType.ToString())
                   {
                       IsVisible = IsVisible,
                       IsSparklineData = IsSparklineData,
                       IsHyperlinkData = IsHyperlinkData,
                       FormatString = FormatString,
                       ColumnStyle = ColumnStyle.ToModel(),
                       TotalAggregation = TotalAggregation,
                       SortOrder = SortOrder,
                       ColumnBinding = ColumnBinding
                   };
        }

        public static TableColumnViewModel FromModel(TableColumn column)
        {
            // The type is stored by its ToString name and read back with Type.GetType. The
            // constructor sets DataType before the initializer assigns FormatString, so validation
            // sees the right type.
            return new TableColumnViewModel(column.Name, column.Label, Type.GetType(column.DataType))
                   {
                       IsVisible = column.IsVisible,
                       IsHyperlinkData = column.IsHyperlinkData,
                       IsSparklineData = column.IsSparklineData,
                       FormatString = column.FormatString,
                       ColumnStyle = TableColumnStyleViewModel.FromModel(column.ColumnStyle),
                       TotalAggregation = column.TotalAggregation,
                       SortOrder = column.SortOrder,
                       ColumnBinding = column.ColumnBinding,
                   };
        }

        public TableColumnStyleViewModel ColumnStyle
        {
            get
            {
                return _columnStyle;
            }
            set
            {
                // Assigned without a change notification.
                _columnStyle = value;

                if (_columnStyle != null)
                {
                    _columnStyle.LinkLogicalParent(this);
                }
            }
        }

        public Aggregation TotalAggregation
        {
            get { return _totalAggregation; }
            set { Set(() => TotalAggregation, ref _totalAggregation, value); }
        }

        public SortOrder SortOrder
        {
            get { return _sortOrder; }
            set { Set(() => SortOrder, ref _sortOrder, value); }
        }

        /// <summary>
        /// Is the resulting hyperlinked page design a report (false), or a page containing hte content (true)
        /// </summary>
        public bool IsHyperlinkData { get; set; }
    }
}
