/*
 * Holds one labelled, selectable share option and reports to its owner when it becomes selected.
 */
using GalaSoft.MvvmLight;
using System;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public class ShareSnippetModeViewModel : ViewModelBase
    {
        public ShareSnippetModeViewModel(string label, Action<ShareSnippetModeViewModel> OnCheckedCallback)
        {
            this.Label = label;
            this.OnCheckedCallback = OnCheckedCallback;
        }

        public string Label { get; set; }
        public Action<ShareSnippetModeViewModel> OnCheckedCallback { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Set returns false when the value is unchanged, so the callback runs only on a
                // change from false to true; deselection never calls it. OnCheckedCallback must be
                // non-null before IsSelected is first set to true.
                if (Set(() => IsSelected, ref _isSelected, value))
                {
                    if (value)
                    {
                        this.OnCheckedCallback(this);
                    }
                }
            }
        }
    }
}
