/*
 * Backs the wizard's finished page with fixed label text from Labels and three checkboxes whose
 * values live on the shared Setup model's OnExit flags, not in this object. The constructor
 * subscribes to setup-type changes on the default messenger, so LaunchAMS follows the chosen type.
 * Cleanup must run to drop that subscription.
 */
namespace Setup_VM.Install
{
  using GalaSoft.MvvmLight;
  using GalaSoft.MvvmLight.Messaging;
  using static Setup_VM.Messages;
  using Setup_M;
  using System.Windows;

  public class FinishedPageViewModel : WizardPageViewModelBase
  {
    private Setup Setup { get; set; }

    public FinishedPageViewModel(IMessenger messengerInstance, Setup setup)
      : base(Message.PageActivatedFinished, messengerInstance)
    {
      this.Setup = setup;
      Messenger.Default.Register<SetupType>(this, Message.SelectedSetupTypeChanged, new System.Action<SetupType>(this.SelectedSetupTypeChanged));
    }

    public override void Cleanup()
    {
      // Unregisters this instance's SetupType handler for this token.
      Messenger.Default.Unregister<SetupType>(this, Message.SelectedSetupTypeChanged);
      base.Cleanup();
    }

    /// <summary>
    /// Unknown clears the launch flag, and Typical or Server set it; any other value matches no
    /// case and leaves the flag as it was.
    /// </summary>
    private void SelectedSetupTypeChanged(SetupType setupType)
    {
      switch (setupType)
      {
        case SetupType.Unknown:
          this.LaunchAMS = false;
          break;
        case SetupType.Typical:
        case SetupType.Server:
          this.LaunchAMS = true;
          break;
      }
    }

    public override string DisplayName => Labels.Finished;

    public string FinishedMessage0 => Labels.FinishedPageLine0;

    public string FinishedMessage1 => Labels.FinishedPageLine1;

    public string FinishedMessage2 => Labels.FinishedPageLine2;

    public string LaunchAMSMessage => Labels.LaunchAMSMessage;

    public string ViewLogMessage => Labels.ViewLogMessage;

    public string ViewReadMeMessage => Labels.ViewReadMeMessage;

    public bool LaunchAMS
    {
      get => this.Setup.OnExitLaunchAMS;
      set
      {
        this.Setup.OnExitLaunchAMS = value;
        // Notifies bindings because this setter is also reached from the message handler; ViewLog
        // and ViewReadMe change the model without notifying.
        this.RaisePropertyChanged(nameof (LaunchAMS));
      }
    }

    public bool ViewLog
    {
      get => this.Setup.OnExitViewLog;
      set => this.Setup.OnExitViewLog = value;
    }

    public bool ViewReadMe
    {
      get => this.Setup.OnExitViewReadMe;
      set => this.Setup.OnExitViewReadMe = value;
    }

    /// <summary>
    /// Computed on each read from ServerInstall with no change notification, so a bound view only
    /// updates when it reads the value again.
    /// </summary>
    public Visibility LaunchAMSVisibility => !this.Setup.ServerInstall ? Visibility.Collapsed : Visibility.Visible;

    public FinishedPageViewModel ViewModel => this;
  }
}
