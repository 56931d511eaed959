/*
 * Gates the wizard on accepting the license. The accept control is enabled once the text has been
 * scrolled to the end. Each accept click toggles LicenseAccepted, and that value is mirrored into
 * IsValid. The click travels as a LicenseClick message sent through MessengerInstance and is
 * handled by the handler registered on Messenger.Default.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using Message = Setup_VM.Messages.Message;

namespace Setup_VM.Install
{
    public class LicensePageViewModel : WizardPageViewModelBase
    {
        bool _licenseAccepted;
        bool _licenseAcceptedIsEnabled;

        public override string DisplayName => Labels.License;

        public string LicenseAcceptLabel => Labels.LicenseAccept;

        public string LicenseAcceptDirectionsLabel => Labels.LicenseAcceptDirectionsLabel;

        public string LicenseAcceptToolTip => Labels.LicenseAcceptToolTip;

        public RelayCommand LicenseAcceptedCommandClick { get; set; }

        public LicensePageViewModel(IMessenger messengerInstance) : base(Message.PageActivatedLicense, messengerInstance)
        {
            // Starts invalid; only setting LicenseAccepted to true makes the page valid.
            IsValid = false;

            Messenger.Default.Register<bool>(this, Message.LicenseClick, LicenseAcceptedClick);
            Messenger.Default.Register<bool>(this, Message.LicenseScrollToEnd, LicenseScrollToEnd);

            LicenseAcceptedCommandClick = new RelayCommand(() => { MessengerInstance.Send(true, Message.LicenseClick); }, () => true);
        }

        private void LicenseScrollToEnd(bool obj)
        {
            // This is one-way: the message only ever enables the control, and nothing here
            // disables it again.
            LicenseAcceptedIsEnabled = true;
        }

        void LicenseAcceptedClick(bool value)
        {
            // Toggles rather than sets, so each click message flips the state, and two messages in
            // a row leave it unchanged.
            LicenseAccepted = !LicenseAccepted;
        }

        public bool LicenseAcceptedIsEnabled
        {
            get => _licenseAcceptedIsEnabled;
            set
            {
                if (!value.Equals(_licenseAcceptedIsEnabled))
                {
                    _licenseAcceptedIsEnabled = value;

                    RaisePropertyChanged(nameof(LicenseAcceptedIsEnabled));
                }
            }
        }

        public override void Cleanup()
        {
            Messenger.Default.Unregister<bool>(this, Message.LicenseClick, LicenseAcceptedClick);
            Messenger.Default.Unregister<bool>(this, Message.LicenseScrollToEnd, LicenseScrollToEnd);

            base.Cleanup();
        }

        public LicensePageViewModel ViewModel => this;

        public bool LicenseAccepted
        {
            get => _licenseAccepted;
            set
            {
                // The guard skips notices when nothing changed; otherwise IsValid follows the
                // accepted state in both directions.
                if (!_licenseAccepted.Equals(value))
                {
                    _licenseAccepted = value;
                    IsValid = value;
                    RaisePropertyChanged(nameof(LicenseAccepted));
                }
            }
        }
    }
}
