/*
 * Holds the settings for a new report: whether it is interactive, whether full formatting is kept,
 * how results are inserted and the layout. The four insert methods are static objects built once
 * and shared by every instance, so selecting one stores a reference to a shared object rather than
 * a copy. Every setter goes through MVVM Light's Set, which raises PropertyChanged only when the
 * value actually changes.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query.Presentation
{
    public class NewReportProperties : ViewModelBase, IQueryProperties
    {
        public bool IsInteractive
        {
            get => _isInteractive;
            set => Set(() => IsInteractive, ref _isInteractive, value);
        }
        
        public bool IsRetainFullFormat
        {
            get => _isRetainFullFormat;
            set => Set(() => IsRetainFullFormat, ref _isRetainFullFormat, value);
        }

        /// <summary>
        /// Stays null until ReportInsertMethods is first read. The initializer of
        /// _insertMethodSelected does that read, so the first constructed instance fills this
        /// field.
        /// </summary>
        private static Dictionary<ReportInsertType, InsertMethod> _reportInsertMethods;

        /// <summary>
        /// Builds the lookup on first access and caches it in _reportInsertMethods. The four
        /// InsertMethod objects are shared, so setting IsSelectable on one affects every instance
        /// that shows it.
        /// </summary>
        private static Dictionary<ReportInsertType, InsertMethod> ReportInsertMethods
        {
            get
            {
                return _reportInsertMethods ?? 
                       (_reportInsertMethods = new Dictionary<ReportInsertType, InsertMethod>
                       {
                           {ReportInsertType.Rows, new InsertMethod(ReportInsertType.Rows, "Rows", "pack://application:,,,/RalsaZo.Atlas.Controls.MVM;component/Resources/ReportInsertMethod/ReportInsertMethodRows.jpg")},
                           {ReportInsertType.Columns, new InsertMethod(ReportInsertType.Columns, "Columns", "pack://application:,,,/RalsaZo.Atlas.Controls.MVM;component/Resources/ReportInsertMethod/ReportInsertMethodColumns.jpg")},
                           {ReportInsertType.CellsHorisontally, new InsertMethod(ReportInsertType.CellsHorisontally, "Cells Horisontally", "pack://application:,,,/RalsaZo.Atlas.Controls.MVM;component/Resources/ReportInsertMethod/ReportInsertMethodCellsHorisontally.jpg")},
                           {ReportInsertType.CellsVertically, new InsertMethod(ReportInsertType.CellsVertically, "Cells Vertically", "pack://application:,,,/RalsaZo.Atlas.Controls.MVM;component/Resources/ReportInsertMethod/ReportInsertMethodCellsVertically.jpg")}
                       });
            }
        }

        /// <summary>
        /// Reads the field directly, not the lazy property, so it depends on at least one instance
        /// having been constructed first.
        /// </summary>
        public IEnumerable<InsertMethod> InsertMethods => _reportInsertMethods.Values;

        public InsertMethod InsertMethodSelected
        {
            get => _insertMethodSelected;
            set => Set(() => InsertMethodSelected, ref _insertMethodSelected, value);
        }


        /// <summary>
        /// Maps the enum onto the shared InsertMethod objects. Setting a value that has no entry
        /// throws KeyNotFoundException. The getter throws if InsertMethodSelected has been set to
        /// null.
        /// </summary>
        public ReportInsertType ReportInsertType
        {
            get => InsertMethodSelected.ReportInsertType;
            set => InsertMethodSelected = _reportInsertMethods[value];
        }


        public ReportLayout Layout
        {
            get => _layout;
            set => Set(() => Layout, ref _layout, value);
        }


        public NewReportProperties()
        {
        }

        public static NewReportProperties Sample => new NewReportProperties();


        /// <summary>
        /// Copies each value through its setter, so change notifications fire for the fields that
        /// differ. InsertMethodSelected is copied by reference to the same shared object.
        /// </summary>
        public void LoadFrom(NewReportProperties other)
        {
            IsInteractive = other.IsInteractive;
            IsRetainFullFormat = other.IsRetainFullFormat;
            InsertMethodSelected = other.InsertMethodSelected;
            Layout = other.Layout;
        }

        /// <summary>
        /// Reading ReportInsertMethods here builds the static dictionary on first use and sets the
        /// default to the Rows method.
        /// </summary>
        private InsertMethod _insertMethodSelected = ReportInsertMethods[ReportInsertType.Rows];
        private bool _isInteractive;
        private bool _isRetainFullFormat;
        private ReportLayout _layout;
    }

    public class InsertMethod
    {
        public InsertMethod(ReportInsertType reportInsertType, string description, string icon)
        {
            Description = description;
            ReportInsertType = reportInsertType;
            Icon = icon;
        }

        public string Description { get; }

        public ReportInsertType ReportInsertType { get; }

        /// <summary>
        /// The only mutable member. Because the instances are shared, a change here is seen by
        /// every report's settings.
        /// </summary>
        public bool IsSelectable { get; set; }

        public string Icon { get;  }
    }
}
