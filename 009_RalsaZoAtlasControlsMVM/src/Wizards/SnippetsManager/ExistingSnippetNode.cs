/*
 * Represents one snippet name already present in a folder, with a tick state that reports being
 * ticked to the callback given at construction.
 */
using GalaSoft.MvvmLight;
using System;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public class ExistingSnippetNode : ViewModelBase
    {
        private bool _isChecked;
        public ExistingSnippetNode(string title, Action<ExistingSnippetNode> checkedCallback )
        {
            this.Title = title;
            this.CheckedCallback = checkedCallback;
        }

        public string Title { get; set; }

        private Action<ExistingSnippetNode> CheckedCallback { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // The callback fires only on a change to true, so unticking or re-ticking an
                // already ticked node calls nothing; this lets the owner re-tick a node without
                // re-entering its handler.
                if (Set(() => IsChecked, ref _isChecked, value))
                {
                    if (value)
                    {
                        CheckedCallback.Invoke(this);
                    }
                }
            }
        }
    }
}
