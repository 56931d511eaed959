/*
 * Base view model for context pane items. Subclasses supply Run against the controller and a
 * Title. The base tracks an error message and a rename-mode flag for views to bind to, and raises
 * change notifications for both through Set.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.Controls.MVM.DrillDown.ContextPane.Panes
{
    public abstract class ContextItemViewModelBase : ViewModelBase
    {
	    private string _errorMessage;
	    bool _isInRenameMode;
        public abstract void Run(IAtlasController atlas);

        public RelayCommand RenameCommand
        {
            get { return new RelayCommand(() => { IsInRenameMode = true; }); }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
	        set => Set(() => ErrorMessage, ref _errorMessage, value);
        }
        public bool IsInRenameMode
        {
            get => _isInRenameMode;
	        set => Set(() => IsInRenameMode, ref _isInRenameMode, value);
        }
        public virtual string Title { get; set; }
    }
}
