/*
 * Tokens that pair message senders with receivers on the MVVM Light messenger; a handler
 * registered under one token gets only the sends made with that same token.
 */
namespace Setup_VM
{
  public static class Messages
  {
    public enum Message
    {
      CancelSetup,
      CursorBusy,
      LicenseClick,
      ManagementServiceHostNameChanged,
      ManagementServicePortChanged,
      NextPage,
      PageActivatedFinished,
      PageActivatedInstall,
      PageActivatedRunningTasks,
      PageActivatedUninstall,
      ProgressCurrent,
      ProgressShow,
      RemoveSettingsChanged,
      RunningTasksRefresh,
      SelectedSetupTypeChanged,
      SetupUpgradeChanged,
      PageActivatedRestartRequired,
      LicenseScrollToEnd,
      PageActivatedLicense,
      Na,
    }
  }
}
