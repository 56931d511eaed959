/*
 * NewReportGroup names the output column to group by, and NewReportGroupTotal pairs a group with
 * whether its total is shown.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL.Query;


namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query.Presentation
{
    public class NewReportGroup : ViewModelBase
    {
        public IOutputField Column { get; set; }
    }

    public class NewReportGroupTotal : ViewModelBase
    {
        private bool _isShowTotal;

        public bool IsShowTotal
        {
            get { return _isShowTotal; }
            set { Set(() => IsShowTotal, ref _isShowTotal, value); }
        }

        public NewReportGroup Group { get; set; }

        /// <summary>
        /// Sets the backing field directly, so construction raises no change notification.
        /// </summary>
        public NewReportGroupTotal(NewReportGroup reportGroup, bool isShowTotal)
        {
            Group = reportGroup;
            _isShowTotal = isShowTotal;
        }
    }
}
