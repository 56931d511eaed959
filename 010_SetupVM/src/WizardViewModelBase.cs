/*
 * Core of the setup wizard: it holds the ordered page list, which subclasses build in CreatePages,
 * and moves CurrentPage through it under the Next and Back commands. Changing pages toggles each
 * page's IsCurrentPage, so page activation broadcasts follow navigation. The Enabled flags gate
 * the commands and re-query them when set. Busy and progress state go out on Messenger.Default,
 * cancel is only broadcast, and finishing past the last page raises RequestCloseWizard(true).
 * Installer callbacks feed progress and, on completion, restore navigation and advance a page.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Setup_M;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using WixSharp.UI;

namespace Setup_VM
{
    public abstract class WizardViewModelBase : ViewModelBase
    {
        #region Constructors
        protected WizardViewModelBase(Setup setup)
        {
            Setup = setup;
            // OpenHelp is empty here, so the help command does nothing unless a subclass overrides
            // it.
            ShowHelpCommand = new RelayCommand(OpenHelp);
        }
        #endregion

        #region Events
        public delegate void RequestWizardCloseHandler(bool result);

        public event RequestWizardCloseHandler RequestCloseWizard;
        #endregion

        #region Fields
        protected Setup Setup { get;  }
        RelayCommand _nextCommand;
        protected RelayCommand _installFinished;
        protected WizardPageViewModelBase _currentPage;
        protected RelayCommand _cancelCommand;
        protected RelayCommand _moveNextCommand;
        protected RelayCommand _movePreviousCommand;
        protected  List<WizardPageViewModelBase> _pages;
        /// <summary>
        /// Exposed by reference through PropertyBag, so callers add and read entries on this same
        /// dictionary.
        /// </summary>
        protected Dictionary<string, object> _propertyBag = new Dictionary<string, object>();

        protected string _captionBack = Labels.Back;
        protected string _captionCancel = Labels.Cancel;
        protected string _captionNext = Labels.Next;

        bool _canPrevious = true;
        bool _cancelEnabled = true;
        bool _previousEnabled = true;
        bool _nextEnabled = true;
        bool _helpBtnVisibility = true;
        #endregion

        #region Properties
        /// <summary>
        /// Commands are created on first read and cached, so RaiseCanExecuteChanged in the Enabled
        /// setters reaches the object the view holds.
        /// </summary>
        public ICommand CancelCommand =>
            _cancelCommand ??
            (_cancelCommand = new RelayCommand(RequestCancel, CancelButtonEnabled));

        public ICommand MovePreviousCommand =>
            _movePreviousCommand ??
            (_movePreviousCommand = new RelayCommand(MoveToPreviousPage, () => CanMoveToPreviousPage));

        /// <summary>
        /// False on the first page and when no page is current, since CurrentPageIndex is then -1.
        /// </summary>
        bool CanMoveToPreviousPage => 0 < CurrentPageIndex && PreviousEnabled;

        void MoveToPreviousPage()
        {
            if (CanMoveToPreviousPage)
               CurrentPage = Pages[CurrentPageIndex - 1];
        }

        public ICommand MoveNextCommand =>
            _moveNextCommand ??
            (_moveNextCommand =
                new RelayCommand(MoveToNextPage, () => CanMoveToNextPage));

        protected bool CanMoveToNextPage =>
            CurrentPage != null && CurrentPage.IsValid && NextEnabled;

        protected void MoveToNextPage()
        {
            // The cheap checks come first; Validate runs only when navigation is otherwise
            // allowed, and it can still block the move.
            if (!CanMoveToNextPage || !CurrentPage.Validate()) return;
            Messenger.Default.Send(true, Messages.Message.CursorBusy);
            // With three pages, index 1 moves to index 2, while index 2 is the last and finishes
            // the wizard instead.
            if (CurrentPageIndex < Pages.Count - 1)
                CurrentPage = Pages[CurrentPageIndex + 1];
            else RequestFinish();
            // The cursor is released only after the page switch has finished, including the
            // activation messages it triggers.
            Messenger.Default.Send(false, Messages.Message.CursorBusy);
        }

        protected bool CancelButtonEnabled() => CancelEnabled;
        public bool CancelEnabled
        {
            get => _cancelEnabled;
            set
            {
                _cancelEnabled = value;
                // Raising change on the command makes bindings re-read it; the same cached
                // RelayCommand object comes back, so its CanExecute is raised as well.
                RaisePropertyChanged(nameof(CancelCommand));
                _cancelCommand?.RaiseCanExecuteChanged();
            }
        }

        public bool PreviousEnabled
        {
            get => _previousEnabled;
            set
            {
                _previousEnabled = value;
                RaisePropertyChanged(nameof(MovePreviousCommand));
                _movePreviousCommand?.RaiseCanExecuteChanged();
            }
        }

        public bool NextEnabled
        {
            get => _nextEnabled;
            set
            {
                _nextEnabled = value;
                // Notifies NextCommand, whatever command it currently holds, rather than
                // MoveNextCommand.
                RaisePropertyChanged(nameof(NextCommand));
                _nextCommand?.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand ShowHelpCommand { get; private set; }
        public Dictionary<string, object> PropertyBag => _propertyBag;

        public WizardPageViewModelBase CurrentPage
        {
            get => _currentPage;
            protected set
            {
                // The old page is deactivated before the new one is activated, so its
                // PageDeactivated broadcast precedes the new page's PageActivated one.
                if (value == _currentPage) return;
                if (_currentPage != null)
                    _currentPage.IsCurrentPage = false;
                _currentPage = value;
                if (_currentPage != null)
                    _currentPage.IsCurrentPage = true;
                // Button text and Back availability depend on the page, so they are re-announced
                // on every change.
                RaisePropertyChanged(() => CurrentPage);
                RaisePropertyChanged(() => IsOnLastPage);
                RaisePropertyChanged(() => NextBtnText);
                RaisePropertyChanged(() => CancelBtnText);
                RaisePropertyChanged(() => MovePreviousCommand);
            }
        }

        /// <summary>
        /// With no current page the index is -1, which matches only when Pages is empty.
        /// </summary>
        public bool IsOnLastPage => CurrentPageIndex == Pages.Count - 1;

        /// <summary>
        /// Delegates to the current page, so a page can override GetNextBtnText; the default gives
        /// Finish on the last page and Next elsewhere.
        /// </summary>
        public string NextBtnText => Pages != null && Pages.Count > 0
            ? Pages[CurrentPageIndex].GetNextBtnText(IsOnLastPage)
            : Labels.Next;

        public string BackBtnText => Labels.Back;

        public virtual string CancelBtnText => Labels.Cancel;

        public bool HelpBtnVisibility
        {
            get => _helpBtnVisibility;
            set
            {
                if (_helpBtnVisibility == value) return;
                _helpBtnVisibility = value;
                RaisePropertyChanged(() => HelpBtnVisibility);
            }
        }

        public List<WizardPageViewModelBase> Pages
        {
            get
            {
                // CreatePages must assign Pages or _pages. While it leaves them null, every read
                // calls it again and returns null.
                if (_pages == null) CreatePages();
                return _pages;
            }
            protected set => _pages = value;
        }
        #endregion

        #region Methods
        protected abstract void CreatePages();
        protected abstract void Finished();

        protected virtual void OpenHelp()
        {
        }

        protected int CurrentPageIndex => CurrentPage == null ? -1 : Pages.IndexOf(CurrentPage);

        static void RequestCancel()
        {
            // Only broadcasts CancelSetup; closing or stopping setup is left to whoever handles
            // that token.
            Messenger.Default.Send(true, Messages.Message.CancelSetup);
        }

        void RequestFinish()
        {
            RequestClose(true);
        }

        void RequestClose(bool result)
        {
            RequestCloseWizard?.Invoke(result);
        }

        #region InstallerProgress

        #region Event Handlers
        public bool CanPrevious
        {
            get => _canPrevious;
            set
            {
                _canPrevious = value;
                RaisePropertyChanged("CanPrevious");
            }
        }

        public ICommand FinishedCommand
        {
            get => _installFinished ?? (_installFinished = new RelayCommand(Finished));

            set => NextCommand = (RelayCommand) value;
        }

        public ICommand NextCommand
        {
            // Defaults to a normal navigation command. The setter casts, so an ICommand that is
            // not a RelayCommand throws InvalidCastException.
            get => _nextCommand ?? (_nextCommand = NextPageCommand);
            set
            {
                _nextCommand = (RelayCommand) value;
                RaisePropertyChanged("NextCommand");
            }
        }

        /// <summary>
        /// Builds a new command on every read, so assigning it installs a fresh instance.
        /// </summary>
        protected RelayCommand NextPageCommand => new RelayCommand(MoveToNextPage, () => CanMoveToNextPage);


        #endregion

        #region Methods

        /// <summary>
        /// Because this is async void, the caller resumes at the first await. By then the messages
        /// have been sent and the buttons switched, and the two-second delay completes with nothing
        /// after it.
        /// </summary>
        protected async void ShowBusy(bool state)
        {
            Messenger.Default.Send(state, Messages.Message.CursorBusy);
            Messenger.Default.Send(state, Messages.Message.ProgressShow);
            ButtonsEnabled(!state);
            await TaskDelay();
        }

        protected static async Task TaskDelay()
        {
            await Task.Delay(TimeSpan.FromSeconds(2));
        }

        protected void ButtonsEnabled(bool value)
        {
            CancelEnabled = value;
            PreviousEnabled = value;
            NextEnabled = value;
        }

        protected void OnMoveNext(bool obj)
        {
            MoveToNextPage();
        }

        protected void Installer_ProgressChanged(object sender, EventArgs e)
        {
            // Forwards the installer's position on the ProgressCurrent token; progress pages keep
            // it only if it is larger than their Progress.
            Messenger.Default.Send(Setup.Installer.ProgressCurrentPosition, Messages.Message.ProgressCurrent);
        }

        protected void Installer_Complete()
        {
            // Sets IsValid first so CanMoveToNextPage can be true again, and restores the default
            // Next behaviour before re-enabling the buttons.
            CurrentPage.IsValid = true;
            NextCommand = NextPageCommand;
            ButtonsEnabled(true);
            
            // Moves by direct assignment, skipping Validate and the busy cursor. With four pages,
            // completion at index 2 shows index 3, and at index 3 the page stays.
            if (CurrentPageIndex + 1 < Pages.Count)
                CurrentPage = Pages[CurrentPageIndex + 1];
        }

        #endregion

        #endregion

        #region Customize Captions

        public string NextCaption
        {
            get => _captionNext;
            set
            {
                // The caption setters raise change even when the value is unchanged.
                _captionNext = value;
                RaisePropertyChanged("NextCaption");
            }
        }

        public string CancelCaption
        {
            get => _captionCancel;
            set
            {
                _captionCancel = value;
                RaisePropertyChanged("CancelCaption");
            }
        }

        public string MovePreviousCaption
        {
            get => _captionBack;
            set
            {
                _captionBack = value;
                RaisePropertyChanged("MovePreviousCaption");
            }
        }

        #endregion


        #endregion
    }
}
