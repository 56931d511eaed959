/*
 * Restart-required wizard page: it exposes the four restart caption lines from Labels under the
 * names InstallCaption0–3. Through its base it sends PageActivatedRestartRequired on activation
 * and follows progress broadcasts like the install page.
 */
#region Using Directives

using GalaSoft.MvvmLight.Messaging;
#endregion

namespace Setup_VM.Install
{
    public class RestartRequiredPageViewModel : WizardProgressPageViewModelBase
    {

        #region Constructors

        public RestartRequiredPageViewModel(IMessenger messengerInstance) : base(Messages.Message.PageActivatedRestartRequired, messengerInstance)
        {
        }

        #endregion

        #region Properties

        public string  InstallCaption0 => Labels.RestartRequiredCaption0;

        public string InstallCaption1 =>Labels.RestartRequiredCaption1;

        public string InstallCaption2 =>Labels.RestartRequiredCaption2;
        public string InstallCaption3 =>Labels.RestartRequiredCaption3;
        public override string DisplayName => Labels.RestartRequired;
        #endregion     
    }
}
