/*
 * Uninstall welcome page whose one input, RemoveSettings, is broadcast on the default messenger
 * under RemoveSettingsChanged and also switches the third message line between two label variants.
 */
namespace Setup_VM.Install
{
  using System.Windows;
  using GalaSoft.MvvmLight;
  using GalaSoft.MvvmLight.Messaging;

  public class WelcomeUninstallPageViewModel : WizardPageViewModelBase
  {
    private bool _removeSettings;

    public override string DisplayName => Labels.Welcome;

    public string WelcomeMessage0 => Labels.UninstallWelcomePageLine0;

    public string WelcomeMessage1 => Labels.UninstallWelcomePageLine1;

    public string WelcomeMessage2 => this.RemoveSettings ? Labels.UninstallWelcomePageLine2RemoveSettings : Labels.UninstallWelcomePageLine2;

    public string RemoveSettingsLabel => Labels.UninstallRemoveSettings;

    public string RemoveSettingsToolTip => Labels.UninstallRemoveSettingsToolTip;

    public WelcomeUninstallPageViewModel ViewModel => this;

    public WelcomeUninstallPageViewModel(IMessenger messengerInstance)
      : base(messengerInstance)
    {
    }

    public bool RemoveSettings
    {
      get => this._removeSettings;
      set
      {
        // Setting the same value again returns early, so no duplicate message or notification goes
        // out.
        if (this.RemoveSettings.Equals(value))
          return;
        this._removeSettings = value;
        Messenger.Default.Send(this.RemoveSettings, Messages.Message.RemoveSettingsChanged);
        // WelcomeMessage2 is computed from RemoveSettings, so its binding must be told to read it
        // again.
        this.RaisePropertyChanged("WelcomeMessage2");
      }
    }
  }
}
