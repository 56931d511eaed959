/*
 * Shows the outcome of an upload as labelled counts: inserted, updated and deleted rows, plus an
 * optional result value. All four RecordCount entries live in RecordCounts. VisibleRecordCounts is
 * a filtered view over that collection that shows only entries whose IsVisible is true. Update
 * fills the three row counts, and SetReturnValue shows or hides the result entry and refreshes the
 * view.
 */
namespace RalsaZo.Atlas.Controls.MVM.Common
{
    using System.Collections.ObjectModel;
    using GalaSoft.MvvmLight;
    using System.ComponentModel;
    using System.Collections.Specialized;
    using System.Windows.Data;

    public class UploadResultStatisticsViewModel : ViewModelBase, IRecordCount
    {
        public ObservableCollection<RecordCount> RecordCounts { get; } = new ObservableCollection<RecordCount>();

        private RuntimeStatus _status;

        private readonly CollectionViewSource _visibleRecordViewSource;

        public UploadResultStatisticsViewModel()
        {
            InsertCount = new RecordCount("Inserted", this);
            UpdateCount = new RecordCount("Updated", this);
            DeletedCount = new RecordCount("Deleted", this);

            // Return value is not visible by default
            ReturnValue = new RecordCount("Result", this) {IsVisible = false};
            
            RecordCounts.Add(InsertCount);
            RecordCounts.Add(UpdateCount);
            RecordCounts.Add(DeletedCount);
            RecordCounts.Add(ReturnValue);

            _visibleRecordViewSource = new CollectionViewSource()
            {
                Source = RecordCounts
            };
            VisibleRecordCounts = _visibleRecordViewSource.View;
            // Changing IsVisible later does not re-run this filter by itself, so every visibility
            // change must be followed by Refresh, as SetReturnValue does.
            VisibleRecordCounts.Filter = item =>
            {
                var rc = item as RecordCount;
                return rc != null && rc.IsVisible;
            };
        }

        private void EmptyEventHandler(object sender, NotifyCollectionChangedEventArgs e) { }

        private RecordCount InsertCount { get; set; }
        private RecordCount UpdateCount { get; set; }
        private RecordCount DeletedCount { get; set; }
        public RecordCount ReturnValue { get; set; }

        public void Update(int inserted, int updated, int deleted)
        {
            InsertCount.Value = inserted;
            UpdateCount.Value = updated;
            DeletedCount.Value = deleted;
        }

        public RuntimeStatus Status
        {
            get { return _status; }
            set { Set(() => Status, ref _status, value); }
        }

        public ICollectionView VisibleRecordCounts { get; }

        public void SetReturnValue(string returnFieldValue)
        {
            // Null, empty or whitespace input hides the result row, while "42" shows it with Value
            // "42". Refresh then re-runs the filter so the row appears or disappears at once.
            ReturnValue.IsVisible = !string.IsNullOrWhiteSpace(returnFieldValue);

            ReturnValue.Value = returnFieldValue;
            VisibleRecordCounts.Refresh();
        }
    }
}
