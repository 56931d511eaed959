/*
 * Supplies the install wizard's welcome page with its title and three fixed message lines from
 * Labels, and passes a null messenger to the base class.
 */
namespace Setup_VM.Install
{
  using GalaSoft.MvvmLight.Messaging;

  public class WelcomePageViewModel : WizardPageViewModelBase
  {
    public override string DisplayName => Labels.Welcome;

    public string WelcomeMessage0 => Labels.InstallWelcomePageLine0;

    public string WelcomeMessage1 => Labels.InstallWelcomePageLine1;

    public string WelcomeMessage2 => Labels.InstallWelcomePageLine2;

    public WelcomePageViewModel ViewModel => this;

    public WelcomePageViewModel()
      : base((IMessenger) null)
    {
    }
  }
}
