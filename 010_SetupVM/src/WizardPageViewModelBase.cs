/*
 * Base for each wizard page view model. The wizard sets IsCurrentPage, whose setter fires
 * PageActivated or PageDeactivated. When a page was built with an activation token other than Na,
 * those broadcast true or false on Messenger.Default under that token. Pages report readiness
 * through IsValid, can veto moving on through Validate, and choose the Next button text.
 */
using System;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
namespace Setup_VM
{
    public abstract class WizardPageViewModelBase : ViewModelBase
    {
        #region Constructors
        protected WizardPageViewModelBase(IMessenger messengerInstance = null)
            : base(messengerInstance)
        {
        }

        protected WizardPageViewModelBase(Messages.Message pageActivatedMessage, IMessenger messengerInstance = null)
            : base(messengerInstance)
        {
            PageActivatedMessage = pageActivatedMessage;
        }
        #endregion

        #region Fields
        bool _isCurrentPage;
        bool _isValid = true;
        #endregion

        #region Properties

        public abstract string DisplayName { get; }
        public bool IsCurrentPage
        {
            get => _isCurrentPage;
            set
            {
                // Ignoring repeated values keeps activation messages to one per real change; the
                // hook runs before PropertyChanged is raised.
                if (value == _isCurrentPage) return;
                _isCurrentPage = value;
                if (_isCurrentPage)
                    PageActivated();
                else
                    PageDeactivated();
                RaisePropertyChanged(() => IsCurrentPage);
            }
        }
        public int TopRowHeader => 6000;

        public virtual bool IsValid
        {
            get => _isValid;
            set
            {
                if (_isValid.Equals(value)) return;
                _isValid = value;
                RaisePropertyChanged(nameof(IsValid));
            }
        }

        /// <summary>
        /// Stays Na when the token-less constructor is used, which turns both activation broadcasts
        /// off.
        /// </summary>
        private Messages.Message PageActivatedMessage { get; } = Messages.Message.Na;
        #endregion

        #region Methods

        /// <summary>
        /// Called by the wizard just before leaving the page forward; returning false keeps the
        /// wizard on this page.
        /// </summary>
        internal virtual bool Validate() => true;
        internal virtual void PageActivated()
        {
            if (!PageActivatedMessage.Equals(Messages.Message.Na))
                Messenger.Default.Send(true, PageActivatedMessage);
        }
        internal void PageDeactivated()
        {
            if (!PageActivatedMessage.Equals(Messages.Message.Na))
                Messenger.Default.Send(false, PageActivatedMessage);
        }

        internal virtual string GetNextBtnText(bool isOnLastPage) => isOnLastPage ? Labels.Finish : Labels.Next;

        #endregion
    }
}
