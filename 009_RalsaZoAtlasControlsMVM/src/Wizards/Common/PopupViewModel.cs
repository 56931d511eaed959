/*
 * Serves as the base for wizard popups. It holds any content object and an open flag, and runs an
 * optional callback whenever the popup is closed through IsOpen.
 */
using System;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Common
{
    /// <summary>
    /// Pop-up view model base implementation
    /// </summary>
    public class PopupViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Gets or sets the close action.
        /// </summary>
        /// <value>The close action.</value>
        public Action CloseAction
        {
            get;
            set;
        }

        private bool _isOpen;
        /// <summary>
        /// Gets or sets a value indicating whether this pop up is visible and focused.
        /// </summary>
        /// <value><c>true</c> if this pop up is open; otherwise, <c>false</c>.</value>
        public bool IsOpen
        {
            get { return _isOpen; }
            set { Set(() => IsOpen, ref _isOpen, value);
            // CloseAction runs after the flag is stored, on every false assignment, even if the
            // popup was already closed. Setting false twice calls it twice; setting true never
            // calls it.
            if (!value && CloseAction != null)
                CloseAction();
            }
        }

        private object _content;
        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        public object Content
        {
            get { return _content; }
            set { Set(()=> Content, ref _content, value); }
        }
    }

}
