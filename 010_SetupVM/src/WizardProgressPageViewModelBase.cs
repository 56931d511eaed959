/*
 * Base for wizard pages that show install progress. Each instance subscribes on Messenger.Default
 * to ProgressShow, which swaps the caption text for a progress bar, and to ProgressCurrent, which
 * feeds Progress. WizardViewModelBase sends both, from ShowBusy and from installer progress
 * events. Progress only moves forward and is reset when the page becomes current. Cleanup must run
 * to end the subscriptions.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
namespace Setup_VM
{
    public abstract class WizardProgressPageViewModelBase : WizardPageViewModelBase
    {
        #region Constructors
        protected WizardProgressPageViewModelBase(Messages.Message pageActivatedMessage, IMessenger messengerInstance = null)
            : base(pageActivatedMessage, messengerInstance)

        {
            // Every constructed page subscribes, current or not, so all progress pages update
            // together from the same broadcast.
            Messenger.Default.Register<bool>(this, Messages.Message.ProgressShow, ProgressShow);
            Messenger.Default.Register<int>(this, Messages.Message.ProgressCurrent, (int p) => { Progress = p; });
        }

        #endregion
		
		#region Fields
        /// <summary>
        /// Left at default(Visibility), which is Visible, so the captions show and the bar stays
        /// collapsed until ProgressShow arrives.
        /// </summary>
        Visibility _installTextVisible;
        int _progress;
        int _progressTotal;
        Visibility _progessVisible = Visibility.Collapsed;
        Visibility _okButtonVisible = Visibility.Collapsed;
        #endregion
        #region Methods
        public override void Cleanup()
        {
            Messenger.Default.Unregister<bool>(this, Messages.Message.ProgressShow, ProgressShow);
            // Unregistering without an action removes every int handler this object holds for
            // ProgressCurrent, including the lambda.
            Messenger.Default.Unregister<int>(this, Messages.Message.ProgressCurrent);
            base.Cleanup();
        }
        void ProgressShow(bool show)
        {
            // ProgressTotal is overwritten with the same fixed value on every call, whether
            // showing or hiding.
            ProgressTotal = 314852398;
            InstallTextVisible =  show ? Visibility.Collapsed : Visibility.Visible;
            ProgessBarVisible = show ? Visibility.Visible : Visibility.Collapsed ;
        }

        /// <summary>
        /// Resets the progress field (the setter ignores smaller values), then runs the base
        /// activation.
        /// </summary>
        internal override void PageActivated()
        {
            _progress = 0;
            RaisePropertyChanged(nameof(Progress));
            base.PageActivated();
        }
        #endregion
        #region Properties

        public int Progress
        {
            get => _progress;
            set
            {
                // Only strictly larger values are kept: at 40, a report of 30 or 40 is dropped,
                // while 55 is stored and raised.
                if (value <= Progress) return;
                _progress = value;
                RaisePropertyChanged(nameof(Progress));
            }
        }
        public int ProgressTotal
        {
            get => _progressTotal;
            set{
                _progressTotal = value;
                RaisePropertyChanged(nameof(ProgressTotal));}
        }

        public Visibility ProgessBarVisible
        {
            get => _progessVisible;
            protected set
            {
                if (ProgessBarVisible == value) return;
                _progessVisible = value;
                RaisePropertyChanged(nameof(ProgessBarVisible));
            }
        }

        public Visibility InstallTextVisible
        {
            get => _installTextVisible;
            protected set
            {
                if (InstallTextVisible == value) return;
                _installTextVisible = value;
                RaisePropertyChanged(nameof(InstallTextVisible));
            }
        }

        public Visibility OkButtonVisible
        {
            get => _okButtonVisible;
            private set
            {
                if (OkButtonVisible == value) return;
                _okButtonVisible = value;
                RaisePropertyChanged(nameof(OkButtonVisible));
            }
        }
        #endregion

    }
}
