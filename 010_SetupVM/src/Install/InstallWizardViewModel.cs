/*
 * Drives the setup wizard. It chooses the page sequence from the machine's install state, copies
 * values that pages publish over the messenger into the shared Setup object, and retargets the
 * Next button as each page activates. Page activation messages make the handlers here swap
 * NextCommand and NextCaption between ordinary paging and the page's own action: install,
 * uninstall, end tasks or restart. While an action runs, InstallerEnabled disables all four action
 * commands and the busy state is shown. Each action ends by moving on, refreshing a page or
 * shutting the application down.
 */
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.ServiceConfig;
using Setup_M;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Messenger = GalaSoft.MvvmLight.Messaging.Messenger;
using Message = Setup_VM.Messages.Message;
using System.Windows.Input;

namespace Setup_VM.Install
{
    public class InstallWizardViewModel : WizardViewModelBase
    {
        RelayCommand _installerCommand;
        RelayCommand _endRunningTasksCommand;
        RelayCommand _uninstallCommand;
        RelayCommand _restartCommand;

        /// <summary>
        /// Registration comes first so that the initial values sent further down can reach these
        /// handlers.
        /// </summary>
        public InstallWizardViewModel(Setup setup) : base(setup)
        {
            Messenger.Default.Register<bool>(this, Message.NextPage, OnMoveNext);
            Messenger.Default.Register<bool>(this, Message.PageActivatedFinished, PageActivatedFinished);
            Messenger.Default.Register<bool>(this, Message.PageActivatedInstall, PageActivatedInstall);
            Messenger.Default.Register<bool>(this, Message.PageActivatedLicense, PageActivatedLicense);
            Messenger.Default.Register<bool>(this, Message.PageActivatedRestartRequired, PageActivatedRestart);
            Messenger.Default.Register<bool>(this, Message.PageActivatedRunningTasks, PageActivatedRunningTasks);
            Messenger.Default.Register<bool>(this, Message.PageActivatedUninstall, PageActivatedUninstall);
            Messenger.Default.Register<bool>(this, Message.RemoveSettingsChanged, RemoveSettingsChanged);
            Messenger.Default.Register<bool>(this, Message.SetupUpgradeChanged, SetupUpgradeChanged);
            Messenger.Default.Register<int>(this, Message.ManagementServicePortChanged, ManagementServicePortChanged);
            Messenger.Default.Register<SetupType>(this, Message.SelectedSetupTypeChanged, SelectedSetupTypeChanged);
            Messenger.Default.Register<string>(this, Message.ManagementServiceHostNameChanged, ManagementServiceHostNameChanged);

            // Pages is read only for its getter's effect, and the result is discarded. It comes
            // before the sends so that page view models built by CreatePages already exist to
            // receive the initial values; the setup type page, for example, registers in its
            // constructor.
            _ = Pages;
            // When a setup ini file exists, its saved type, upgrade flag, host and port are
            // rebroadcast so the pages show them; otherwise only the service's default host and
            // port are sent.
            if (Setup.AtlasSetupIniFileExists)
            {
                MessengerInstance.Send(Setup.SelectedSetupType, Message.SelectedSetupTypeChanged);
                MessengerInstance.Send(Setup.SetupUpgrade, Message.SetupUpgradeChanged);
                MessengerInstance.Send(Setup.ManagementServiceHostName, Message.ManagementServiceHostNameChanged);
                MessengerInstance.Send(Setup.ManagementServicePort, Message.ManagementServicePortChanged);
            }
            else
            {
                MessengerInstance.Send(ServiceConfigManagement.DefaultHost, Message.ManagementServiceHostNameChanged);
                MessengerInstance.Send(ServiceConfigManagement.DefaultPort, Message.ManagementServicePortChanged);
            }

            CurrentPage = Pages[0];
        }

        /// <summary>
        /// Unregisters exactly the set registered in the constructor, with the same message keys
        /// and handlers, before the base cleanup.
        /// </summary>
        public override void Cleanup()
        {
            Messenger.Default.Unregister<bool>(this, Message.NextPage, OnMoveNext);
            Messenger.Default.Unregister<bool>(this, Message.PageActivatedFinished, PageActivatedFinished);
            Messenger.Default.Unregister<bool>(this, Message.PageActivatedInstall, PageActivatedInstall);
            Messenger.Default.Unregister<bool>(this, Message.PageActivatedLicense, PageActivatedLicense);
            Messenger.Default.Unregister<bool>(this, Message.PageActivatedRestartRequired, PageActivatedRestart);
            Messenger.Default.Unregister<bool>(this, Message.PageActivatedRunningTasks, PageActivatedRunningTasks);
            Messenger.Default.Unregister<bool>(this, Message.PageActivatedUninstall, PageActivatedUninstall);
            Messenger.Default.Unregister<bool>(this, Message.RemoveSettingsChanged, RemoveSettingsChanged);
            Messenger.Default.Unregister<bool>(this, Message.SetupUpgradeChanged, SetupUpgradeChanged);
            Messenger.Default.Unregister<int>(this, Message.ManagementServicePortChanged, ManagementServicePortChanged);
            Messenger.Default.Unregister<SetupType>(this, Message.SelectedSetupTypeChanged, SelectedSetupTypeChanged);
            Messenger.Default.Unregister<string>(this, Message.ManagementServiceHostNameChanged, ManagementServiceHostNameChanged);

            base.Cleanup();
        }

        private void RemoveSettingsChanged(bool removeSettings)
        {
            RemoveSettings = removeSettings;
        }

        /// <summary>
        /// Set only from the RemoveSettingsChanged message and handed to
        /// Setup.UninstallPreviousVersion.
        /// </summary>
        bool RemoveSettings { get; set; }

        void PageActivatedFinished(bool active)
        {
            // The active flag is ignored here: once this page is reached, Next becomes Close and
            // the Back and Cancel captions are blanked.
            NextCaption = Labels.Close;
            MovePreviousCaption = string.Empty;
            CancelCaption = string.Empty;

            NextCommand = FinishedCommand;
        }

        protected override void Finished()
        {
            Setup.FinishedOptions();

            var dispatcher = Application.Current.Dispatcher;

            // Dispatcher.Invoke runs the shutdown on the UI thread even when Finished is reached
            // from another thread, and waits for it to run.
            dispatcher.Invoke(() =>
            {
                Application.Current.Shutdown();
            });
        }

        void PageActivatedRunningTasks(bool active)
        {
            // With active true, Next runs the page's own action; with false it falls back to
            // ordinary paging.
            NextCommand = active ? EndRunningTasksCommand : NextPageCommand;
        }

        void PageActivatedUninstall(bool active)
        {
            NextCommand = active ? UninstallCommand : NextPageCommand;
        }

        void PageActivatedInstall(bool active)
        {
            NextCaption = active ? Labels.Install : Labels.Next;
            NextCommand = active ? InstallerCommand : NextPageCommand;
        }

        void PageActivatedLicense(bool active)
        {
            // Only the caption changes here; Next keeps whatever command it already has.
            NextCaption = active ? Labels.LicenseAcceptButton : Labels.Next;
        }

        void PageActivatedRestart(bool active)
        {
            NextCaption = active ? Labels.UpdateRestart : Labels.Next;
            NextCommand = active ? RestartCommand : NextPageCommand;
        }

        /// <summary>
        /// These four handlers copy values published by the pages into Setup.
        /// </summary>
        void SelectedSetupTypeChanged(SetupType setupType)
        {
            Setup.SelectedSetupType = setupType;
        }

        void SetupUpgradeChanged(bool setupUpgrade)
        {
            Setup.SetupUpgrade = setupUpgrade;
        }

        void ManagementServicePortChanged(int managementServicePort)
        {
            Setup.ManagementServicePort = managementServicePort;
        }

        void ManagementServiceHostNameChanged(string managementServiceHostName)
        {
            Setup.ManagementServiceHostName = managementServiceHostName;
        }

        public SetupType SelectedSetupType
        {
            get => Setup.SelectedSetupType;
            set => Setup.SelectedSetupType = value;
        }

        /// <summary>
        /// Starts true and is cleared while an action runs, which makes CanExecute return false for
        /// every action command.
        /// </summary>
        bool _installerEnabled = true;
        public bool InstallerEnabled
        {
            get => _installerEnabled;
            set
            {
                _installerEnabled = value;
                RaisePropertyChanged(nameof(InstallerEnabled));
            }
        }

        void EndRunningTasks()
        {
            // The kill runs synchronously on the calling thread between the two busy calls.
            ShowBusy(true);

            Setup.AtlasProcessListKill();

            ShowBusy(false);

            // Processes are listed again after the kill. If none remain, the wizard advances;
            // otherwise RunningTasksRefresh makes the running tasks page re-read and show the
            // processes still left.
            var count = Setup.AtlasProcessList().Count();

            if (count.Equals(0))
            {
                MoveToNextPage();
            }
            else
            {
                Messenger.Default.Send(true, Message.RunningTasksRefresh);
            }
        }

        void UninstallPreviousVersion()
        {
            // Disabling first stops the command from starting a second uninstall while the task
            // runs.
            InstallerEnabled = false;

            ShowBusy(true);

            // The uninstall runs on a thread-pool task. On failure, the busy state and the
            // commands are restored on the UI thread and the exception message is shown. On
            // success nothing is re-enabled, because Uninstall ends the application.
            Task.Run(() =>
            {
                try
                {
                    Uninstall();
                }
                catch (Exception ex)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ShowBusy(false);
                        InstallerEnabled = true;
                        MessageBox.Show(ex.Message);
                    });
                }
            });
        }

        void Uninstall()
        {
            // Runs on the background task; an exception here skips the relaunch and reaches the
            // caller's catch.
            Setup.UninstallPreviousVersion(RemoveSettings);

            Application.Current.Dispatcher.Invoke(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // Give the installer time to write logging to disk
                    var processStartInfo = new ProcessStartInfo
                    {
                        Arguments = "/C ping 127.0.0.1 -n 1 && \"" + System.Windows.Forms.Application.ExecutablePath + "\"",
                        WindowStyle = ProcessWindowStyle.Hidden,
                        CreateNoWindow = true,
                        FileName = "cmd.exe"
                    };

                    // The hidden cmd.exe pings the local address once and then starts this same
                    // executable again. A fresh wizard therefore opens after this one shuts down,
                    // and it builds its pages from the new install state.
                    Process.Start(processStartInfo);
                });

                Application.Current.Shutdown();
            });
        }

        void StartInstaller()
        {
            InstallerEnabled = false;
            ShowBusy(true);

            // Handlers are attached before StartInstall so that no progress or completion event is
            // missed. InstallerEnabled was cleared first, so the command cannot run again and
            // attach them a second time.
            Setup.Installer.ProgressChanged += Installer_ProgressChanged;
            Setup.Installer.SetupComplete += Installer_Complete;

            Setup.StartInstall();
        }

        void Restart()
        {
            // The application exits as soon as Setup.UpdateRestart returns.
            Setup.UpdateRestart();
            Application.Current.Shutdown();
        }

        public ICommand EndRunningTasksCommand
        {
            // Each command is created on first read and then cached; all four share the
            // InstallerEnabled gate.
            get { return _endRunningTasksCommand ?? (_endRunningTasksCommand = new RelayCommand(EndRunningTasks, () => InstallerEnabled)); }
        }

        public ICommand UninstallCommand
        {
            get { return _uninstallCommand ?? (_uninstallCommand = new RelayCommand(UninstallPreviousVersion, () => InstallerEnabled)); }
        }

        public ICommand InstallerCommand
        {
            get { return _installerCommand ?? (_installerCommand = new RelayCommand(StartInstaller, () => InstallerEnabled)); }
        }

        public ICommand RestartCommand
        {
            get { return _restartCommand ?? (_restartCommand = new RelayCommand(Restart, () => InstallerEnabled)); }
        }

        /// <summary>
        /// Exactly one branch applies. If the event log source exists, only the restart page is
        /// added. If a version is installed, the uninstall sequence is built, with the running
        /// tasks page only when Atlas processes are running at build time. Otherwise the full
        /// install sequence is built; for example, a fresh machine with an ini file gets welcome,
        /// license, setup type, install and finished, with no destination page.
        /// </summary>
        protected override void CreatePages()
        {
            List<WizardPageViewModelBase> pages = new List<WizardPageViewModelBase>();

            if (AtlasEventLogSourceExists)
            {
                pages.Add(new RestartRequiredPageViewModel(MessengerInstance));
            }
            else if (IsCurrentlyInstalled)
            {
                pages.Add(new WelcomeUninstallPageViewModel(MessengerInstance));

                if (!Setup.AtlasProcessList().Count().Equals(0))
                {
                    pages.Add(new RunningTasksPageViewModel(MessengerInstance, Setup));
                }

                pages.Add(new UninstallPageViewModel(MessengerInstance));
            }
            else
            {
                pages.Add(new WelcomePageViewModel());
                pages.Add(new LicensePageViewModel(MessengerInstance));
                pages.Add(new SetupTypePageViewModel(MessengerInstance, Setup));

                if (!Setup.AtlasSetupIniFileExists)
                {
                    pages.Add(new DestinationPageViewModel(Setup));
                }

                // The install page receives the installer's progress total up front, so its range
                // is set before StartInstall raises progress events.
                pages.Add(new InstallPageViewModel(MessengerInstance) { ProgressTotal = Setup.Installer.ProgressTotal });
                pages.Add(new FinishedPageViewModel(MessengerInstance, Setup));
            }

            // The backing list is assigned directly; the constructor sets CurrentPage from its
            // first entry.
            _pages = pages;
        }

        public bool IsCurrentlyInstalled => Setup.IsCurrentlyInstalled;

        public bool AtlasEventLogSourceExists => Setup.AtlasEventLogSourceExists;
    }
}
