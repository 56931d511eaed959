/*
 * Supplies the title and captions for the uninstall progress page. It passes the uninstall
 * activation message to its progress-page base, so the wizard can switch Next to the uninstall
 * command while this page is shown.
 */
using GalaSoft.MvvmLight.Messaging;
using Message = Setup_VM.Messages.Message;

namespace Setup_VM.Install
{
    public class UninstallPageViewModel : WizardProgressPageViewModelBase
    {
        public UninstallPageViewModel(IMessenger messengerInstance) : base(Message.PageActivatedUninstall, messengerInstance)
        {
        }

        public string UninstallCaption0 => Labels.UninstallCaption0;

        public string UninstallCaption1 => Labels.UninstallCaption1;

        public string UninstallProgress => Labels.UninstallProgress;

        public override string DisplayName => Labels.Uninstall;
    }
}
