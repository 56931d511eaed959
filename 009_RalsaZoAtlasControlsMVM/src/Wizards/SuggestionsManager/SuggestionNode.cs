/*
 * One suggestion list in the manager; its commands pass it to the manager to select, duplicate,
 * delete, export or rename.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager
{
    public class SuggestionNode : ViewModelBase
    {
        private bool _isSelected;

        /// <summary>
        /// Callback is used without a null check by IsSelected and by every command.
        /// </summary>
        public SuggestionNode(Suggestion suggestion, ISuggestionNodeCallback callback)
        {
            Suggestion = suggestion;
            Callback = callback;
        }

        public Suggestion Suggestion { get; }

        private ISuggestionNodeCallback Callback { get; }

        public string Title => Suggestion.Title;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Set returns true only when the value actually changed, so the manager is told
                // when the node becomes selected, not when it is deselected or set to true again.
                if (Set(() => IsSelected, ref _isSelected, value) && value)
                    Callback.OnSelected(this);
            }
        }

        /// <summary>
        /// Each command getter builds a new RelayCommand on every read, and each command only
        /// passes this node to the callback.
        /// </summary>
        public RelayCommand DuplicateCommand => new RelayCommand(() => Callback.OnDuplicate(this));

        public RelayCommand DeleteCommand => new RelayCommand(() => Callback.OnDelete(this));

        public RelayCommand ExportCommand => new RelayCommand(() => Callback.OnExport(this));

        /// <summary>
        /// The new name arrives as the command parameter; the manager decides whether to accept it.
        /// </summary>
        public RelayCommand<string> RenameCommand => new RelayCommand<string>(name => Callback.OnRename(this, name));
    }
}
