/*
 * Install page of the wizard: it exposes fixed caption texts from Labels for binding. Through its
 * base it announces activation under the PageActivatedInstall token and shows install progress
 * from messenger broadcasts.
 */
#region Using Directives

using GalaSoft.MvvmLight.Messaging;
#endregion

namespace Setup_VM.Install
{
    public class InstallPageViewModel : WizardProgressPageViewModelBase
    {

        #region Constructors

        public InstallPageViewModel(IMessenger messengerInstance) 
            : base(Messages.Message.PageActivatedInstall, messengerInstance)
        {
        }
        #endregion

        #region Properties

        public string InstallCaption0 => Labels.InstallCaption0;

        public string InstallCaption1 => Labels.InstallCaption1;

        public string InstallProgress => Labels.InstallProgress;

        public override string DisplayName => Labels.Install;
        #endregion     
    }
}
