/*
 * An observable collection whose change events can be held back during a batch of edits; on resume
 * one Reset tells the bindings to read the whole collection again.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common
{
    public class ObservableCollection2<T> : ObservableCollection<T>, ICollectionEventsController
    {
        private bool _isSuspended;
        private bool _isChanged;

        public ObservableCollection2()
        {
        }

        public ObservableCollection2(IEnumerable<T> items) : base(items)
        {
        }

        public void SuspendEvents()
        {
            _isSuspended = true;
        }

        /// <summary>
        /// Raises a single Reset (with Count and the indexer) only when something changed while
        /// suspended.
        /// </summary>
        public void ResumeEvents()
        {
            _isSuspended = false;
            if (!_isChanged) return;
            _isChanged = false;
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_isSuspended)
                _isChanged = true;
            else
                base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_isSuspended)
                base.OnPropertyChanged(e);
        }
    }
}
