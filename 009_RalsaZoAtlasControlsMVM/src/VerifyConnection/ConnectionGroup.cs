/*
 * Collects the queries that share one original connection name, together with the target service
 * chosen for them and the selection and error flags shown by the view.
 */
namespace RalsaZo.Atlas.Controls.MVM.VerifyConnection
{
    using System.Collections.Generic;
    using GalaSoft.MvvmLight;

    public class ConnectionGroup : ViewModelBase
    {
        private bool _isError;
        private string _targetServiceName;
        /// <summary>
        /// A plain list, so adding queries raises no change notification.
        /// </summary>
        public List<QueryItem> Queries { get; } = new List<QueryItem>();
        /// <summary>
        /// Groups start selected.
        /// </summary>
        private bool _isSelected = true;
        public ConnectionGroup(string originalConnectionName)
        {
            this.OriginalConnectionName = originalConnectionName;
        }

        public string OriginalConnectionName { get; set; }
        public bool IsError
        {
            get => this._isError;
            set => this.Set(() => this.IsError, ref this._isError, value);
        }

        /// <summary>
        /// Derived from TargetServiceName, so a null or empty target means unmatched; the setter
        /// raises this change whenever the target actually changes.
        /// </summary>
        public bool IsMatched => !string.IsNullOrEmpty(this.TargetServiceName);

        public string TargetServiceName
        {
            get => this._targetServiceName;
            set
            {
                if (this.Set(() => this.TargetServiceName, ref this._targetServiceName, value))
                {
                    this.RaisePropertyChanged(() => this.IsMatched);
                }
            }
        }

        /// <summary>
        /// Plain properties with no change notification, so the view is not told when they are
        /// replaced.
        /// </summary>
        public List<ServiceViewModel> ValidServices { get; set; }
        public bool IsCache { get; set; }
        public bool IsSelected
        {
            get => this._isSelected;
            set => this.Set(() => this.IsSelected, ref this._isSelected, value);
        }
    }
}
