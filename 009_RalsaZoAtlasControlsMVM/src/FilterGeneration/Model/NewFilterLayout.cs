/*
 * Describes one placement for generated filters: its direction, title, description, whether it is
 * a system placement, an absolute or relative row and column position, and the ordered filters
 * assigned to it. Every property setter goes through MVVM Light's Set, so a change notification is
 * raised only when the value actually changes. Load and Build copy all settings to and from a
 * FilterLayout, and they map filters through lookup functions supplied by the caller, keeping the
 * filters' order. Static factories create the system placements: in-row, in-column, in-sheet and
 * in-query.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.FilterGeneration;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using System;

namespace RalsaZo.Atlas.Controls.MVM.FilterGeneration.Model
{
    public class NewFilterLayout : ViewModelBase, IFilterLayout
    {
        #region Properties

        private LayoutDirection _layoutDirection;
        private string _title;
        private string _description;
        private bool _isSystem;
        private bool _isAbsoluteRow;
        private bool _isAbsoluteColumn;
        private int _relativeRow;
        private int _relativeColumn;
        /// <summary>
        /// Absolute positions start at 1, while relative offsets and both absolute flags start at 0
        /// and false.
        /// </summary>
        private int _absoluteRow = 1;
        private int _absoluteColumn = 1;

        /// <summary>
        /// The order here is the order saved by Build. The template editor reorders and moves
        /// filters by changing this collection directly.
        /// </summary>
        public ObservableCollection2<NewFilter> Filters { get; } = new ObservableCollection2<NewFilter>();
        #endregion

        public NewFilterLayout(string id)
        {
            Id = id;
        }

        #region Properties

        public LayoutDirection LayoutDirection
        {
            get { return _layoutDirection; }
            set { Set(nameof(LayoutDirection), ref _layoutDirection, value); }
        }
        public string Title
        {
            get { return _title; }
            set { Set(nameof(Title), ref _title, value); }
        }
        public string Description
        {
            get { return _description; }
            set { Set(nameof(Description), ref _description, value); }
        }
        public bool IsSystem
        {
            get { return _isSystem; }
            set { Set(nameof(IsSystem), ref _isSystem, value); }
        }
        public bool IsAbsoluteRow
        {
            get { return _isAbsoluteRow; }
            set { Set(nameof(IsAbsoluteRow), ref _isAbsoluteRow, value); }
        }
        public bool IsAbsoluteColumn
        {
            get { return _isAbsoluteColumn; }
            set { Set(nameof(IsAbsoluteColumn), ref _isAbsoluteColumn, value); }
        }
        public int AbsoluteRow
        {
            get { return _absoluteRow; }
            set { Set(nameof(AbsoluteRow), ref _absoluteRow, value); }
        }
        public int AbsoluteColumn
        {
            get { return _absoluteColumn; }
            set { Set(nameof(AbsoluteColumn), ref _absoluteColumn, value); }
        }
        public int RelativeRow
        {
            get { return _relativeRow; }
            set { Set(nameof(RelativeRow), ref _relativeRow, value); }
        }
        public int RelativeColumn
        {
            get { return _relativeColumn; }
            set { Set(nameof(RelativeColumn), ref _relativeColumn, value); }
        }

        /// <summary>
        /// Reads Filters.Count on demand and raises no change notification of its own.
        /// </summary>
        public int FiltersCount => Filters.Count;

        #endregion

        public string Id { get; set; }

        /// <summary>
        /// These three flags pass this layout to FilterLayout's static checks and are recomputed on
        /// every read.
        /// </summary>
        public bool IsSystemInRow => FilterLayout.IS_SYSTEM_IN_ROW(this);
        public bool IsSystemInColumn => FilterLayout.IS_SYSTEM_IN_COLUMN(this);
        public bool IsSystemInSheet => FilterLayout.IS_SYSTEM_IN_SHEET(this);

        #region Load and Save

        /// <summary>
        /// Copies every setting, then resolves each stored filter id through lookupFilter in order.
        /// Whatever the lookup returns, including null, is added as it is.
        /// </summary>
        public static NewFilterLayout Load(FilterLayout layout, Func<FieldString, NewFilter> lookupFilter)
        {
            NewFilterLayout result = new NewFilterLayout(layout.Id)
            {
                LayoutDirection = layout.LayoutDirection,
                Title = layout.Title,
                Description = layout.Description,
                IsSystem = layout.IsSystem,
                IsAbsoluteRow = layout.IsAbsoluteRow,
                IsAbsoluteColumn = layout.IsAbsoluteColumn,
                AbsoluteRow = layout.AbsoluteRow,
                AbsoluteColumn = layout.AbsoluteColumn,
                RelativeRow = layout.RelativeRow,
                RelativeColumn = layout.RelativeColumn
            };

            foreach(FieldString id in layout.Filters)
            {
                NewFilter filter = lookupFilter.Invoke(id);
                result.Filters.Add(filter);
            }

            return result;
        }

        /// <summary>
        /// The reverse of Load: copies every setting, including Id, and converts each filter back
        /// to its id through lookupFilter, keeping the collection order.
        /// </summary>
        public FilterLayout Build(Func<NewFilter, FieldString> lookupFilter)
        {
            NewFilterLayout layout = this;

            FilterLayout result = new FilterLayout()
            {
                Id = layout.Id,
                LayoutDirection = layout.LayoutDirection,
                Title = layout.Title,
                Description = layout.Description,
                IsSystem = layout.IsSystem,
                IsAbsoluteRow = layout.IsAbsoluteRow,
                IsAbsoluteColumn = layout.IsAbsoluteColumn,
                AbsoluteRow = layout.AbsoluteRow,
                AbsoluteColumn = layout.AbsoluteColumn,
                RelativeRow = layout.RelativeRow,
                RelativeColumn = layout.RelativeColumn
            };

            foreach (NewFilter filterViewModel in this.Filters)
            {
                FieldString filter = lookupFilter.Invoke(filterViewModel);
                result.Filters.Add(filter);
            }

            return result;
        }

        #endregion

        #region System defined NewFilterLayouts
        /// <summary>
        /// Row direction, relative position, with offsets of 0 rows and -2 columns.
        /// </summary>
        public static NewFilterLayout CreateRowFilterLayout()
        {
            return new NewFilterLayout(FilterLayout.IN_ROW_FILTERS_LAYOUT_ID)
            {
                Title = "In-Row",
                Description = "Inserts filters in the same row",
                IsAbsoluteColumn = false,
                IsAbsoluteRow = false,
                LayoutDirection = LayoutDirection.Right,
                RelativeRow = 0,
                RelativeColumn = -2,
                IsSystem = true
            };
        }

        /// <summary>
        /// Column direction, relative position, with offsets of -2 rows and 0 columns.
        /// </summary>
        public static NewFilterLayout CreateColumnFilterLayout()
        {
            return new NewFilterLayout(FilterLayout.IN_COLUMN_FILTERS_LAYOUT_ID)
            {
                Title = "In-Column",
                Description = "Inserts filters in the same column",
                IsAbsoluteColumn = false,
                IsAbsoluteRow = false,
                LayoutDirection = LayoutDirection.Down,
                RelativeRow = -2,
                RelativeColumn = 0,
                IsSystem = true,
            };
}

        /// <summary>
        /// Uses column direction like the in-column layout, with offsets of -2 rows and +1 column.
        /// </summary>
        public static NewFilterLayout CreateInSheetFilterLayout()
        {
            return new NewFilterLayout(FilterLayout.IN_SHEET_FILTER_LAYOUT_ID)
            {
                Title = "In-Sheet",
                Description = "Inserts filters into the worksheet",
                IsAbsoluteColumn = false,
                IsAbsoluteRow = false,
                RelativeRow = -2,
                RelativeColumn = 1,
                LayoutDirection = LayoutDirection.Down,
                IsSystem = true,
            };
        }

        /// <summary>
        /// The only factory whose id is a literal rather than a FilterLayout constant. It keeps the
        /// default direction and positions, and the template editor never adds filters to it.
        /// </summary>
        public static NewFilterLayout CreateInQueryLayout()
        {
            return new NewFilterLayout("InQuery")
            {
                Title = "In-Query",
                Description = "Filters are not inserted",
                IsSystem = true
            };
        }
        #endregion
    }
}
