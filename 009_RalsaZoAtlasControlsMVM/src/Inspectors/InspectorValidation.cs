/*
 * Holds the current validation issues for an inspector. Validate refills the list from a callback
 * supplied by the owner.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
    public class InspectorValidation : ViewModelBase
    {
        public ObservableCollection<string> Issues { get; } = new ObservableCollection<string>();

        public InspectorValidation(Func<List<string>> getValidationErrorsCallback)
        {
            GetValidationErrorsCallback = getValidationErrorsCallback;
        }

        private Func<List<string>> GetValidationErrorsCallback { get; }

        public bool Validate()
        {
            // Clearing first makes each call replace the earlier results instead of adding to
            // them. HasIssues is computed, so its change is raised by hand for bindings to
            // refresh.
            Issues.Clear();
            Issues.AddRange(GetValidationErrorsCallback());
            RaisePropertyChanged(() => HasIssues);
            return HasIssues;
        }

        public bool HasIssues => Issues.Count > 0;
    }
}
