/*
 * Drives the setup wizard page by page, taking the view's part. ToSetupType walks the welcome and
 * licence pages, and Install goes on through setup type, destination and install to the finished
 * page. Start clears the messenger and re-registers Setup and InstallWizardViewModel in SimpleIoc,
 * so each call gets new objects whose page set reflects what is installed at that moment. The
 * installed state outlives a test, so the constructor and Dispose both uninstall. Dispose also
 * puts back MONO_EVENTLOG_TYPE, which one test changes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Setup_M;
using Setup_VM;
using Setup_VM.Install;
using Xunit;
using Message = Setup_VM.Messages.Message;

namespace RalsaZo.Atlas.Tests.P010
{
    /// <summary>
    /// The setup wizard's page jobs through the ViewModelLocator and the real view models, doing the missing
    /// view's part. The installer stand-in records the product in Mono's file-backed registry; every test
    /// leaves the product uninstalled. AtlasFile's roots (setup ini, licences) point at a test folder.
    /// </summary>
    [Collection("AtlasFile")]
    public class SetupWizardTests : AtlasFileTest
    {
        /// <summary>
        /// Read once at construction so Dispose can restore it. If it was null, setting null
        /// removes the variable again.
        /// </summary>
        private readonly string _eventLogType = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
        private readonly ViewModelLocator _locator = new ViewModelLocator();
        /// <summary>
        /// Set by Start, and read by Next and WaitFor, so they always act on the latest wizard.
        /// </summary>
        private InstallWizardViewModel _wizard;

        public SetupWizardTests()
        {
            // a product left installed by an earlier run or the example would change every page set
            if (_locator.SetupStatic.IsCurrentlyInstalled) _locator.SetupStatic.Installer.StartUninstall();
        }

        public override void Dispose()
        {
            if (_locator.SetupStatic.IsCurrentlyInstalled) _locator.SetupStatic.Installer.StartUninstall();
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", _eventLogType);
            base.Dispose();
        }

        /// <summary>A new start of the setup: fresh messenger, model and wizard, taken from the locator.</summary>
        private InstallWizardViewModel Start()
        {
            // Messenger.Reset replaces the default messenger, so an earlier wizard's registrations
            // get no messages sent afterwards.
            Messenger.Reset();
            // Unregistering drops the instances SimpleIoc has cached, so the locator's next read
            // gets new ones.
            SimpleIoc.Default.Unregister<InstallWizardViewModel>();
            SimpleIoc.Default.Unregister<Setup>();
            SimpleIoc.Default.Register<Setup>();
            SimpleIoc.Default.Register<InstallWizardViewModel>();
            return _wizard = _locator.InstallWizardViewModelStatic;
        }

        private void Next()
        {
            // A disabled Next fails the test with the current page's name instead of the click
            // silently doing nothing.
            Assert.True(_wizard.NextCommand.CanExecute(null), "Next is disabled on " + _wizard.CurrentPage.DisplayName);
            _wizard.NextCommand.Execute(null);
        }

        private void WaitFor<T>()
        {
            // The install page moves on by itself later, so this polls every 50 ms for up to 10
            // seconds. After that, the type assert reports whichever page was reached.
            for (var waited = 0; waited < 10000 && !(_wizard.CurrentPage is T); waited += 50) Thread.Sleep(50);
            Assert.IsType<T>(_wizard.CurrentPage);
        }

        /// <summary>Welcome, licence (scrolled to its end and accepted), up to the setup type page.</summary>
        private SetupTypePageViewModel ToSetupType()
        {
            Start();
            Next();
            var license = Assert.IsType<LicensePageViewModel>(_wizard.CurrentPage);
            // Next stays disabled on the licence page until the view's scroll-to-end message
            // arrives and the licence is accepted.
            Assert.False(_wizard.NextCommand.CanExecute(null));
            Messenger.Default.Send(true, Message.LicenseScrollToEnd);
            license.LicenseAcceptedCommandClick.Execute(null);
            Next();
            return Assert.IsType<SetupTypePageViewModel>(_wizard.CurrentPage);
        }

        private string InstallClient() => Install(setupType =>
        {
            setupType.SetupTypeClient = true;
            setupType.HostName = "mgmt01";
            setupType.Port = 7010;
        });

        private string Install(Action<SetupTypePageViewModel> choose)
        {
            choose(ToSetupType());
            Next();
            var folder = Path.Combine(_root, "Jet Uploader");
            Assert.IsType<DestinationPageViewModel>(_wizard.CurrentPage).DestinationFolder = folder;
            Next();
            Assert.IsType<InstallPageViewModel>(_wizard.CurrentPage);
            // The install page captions Next as Install. The handler is attached before pressing
            // it, so a CanExecuteChanged raised by CancelCommand during the install is caught.
            Assert.Equal("Install", _wizard.NextCaption);
            var cancelRequeried = false;
            _wizard.CancelCommand.CanExecuteChanged += (sender, e) => cancelRequeried = true;
            Next();
            WaitFor<FinishedPageViewModel>();
            Assert.True(cancelRequeried, "Cancel was not disabled while installing");
            return folder;
        }

        [Fact]
        public void FreshClientInstall_GoesThroughEveryPageToFinished()
        {
            var folder = InstallClient();

            // A fresh client install shows all six pages, and the finished page turns the caption
            // into Close.
            Assert.Equal(new[] { "Welcome", "License", "Setup Type", "Destination Folder", "Install", "Completed" }, _wizard.Pages.Select(p => p.DisplayName));
            Assert.Equal("Close", _wizard.NextCaption);
            Assert.True(File.Exists(Path.Combine(folder, "ReadMe.pdf")));
            var setup = _locator.SetupStatic;
            Assert.True(setup.IsCurrentlyInstalled);
            Assert.Equal(SetupType.Client, setup.SelectedSetupType);
            Assert.Equal("mgmt01", setup.ManagementServiceHostName);
            Assert.Equal(7010, setup.ManagementServicePort);
            Assert.True(setup.AtlasSetupIniFileExists);
        }

        [Fact]
        public void NoSetupType_KeepsNextDisabled()
        {
            var setupType = ToSetupType();

            // With no setup type chosen, the page is invalid and Next is disabled. Choosing Server
            // alone enables it.
            Assert.False(setupType.IsValid);
            Assert.False(_wizard.NextCommand.CanExecute(null));
            setupType.SetupTypeServer = true;
            Assert.True(_wizard.NextCommand.CanExecute(null));
        }

        [Fact]
        public void SecondRun_RunningTasksEndsAProcessOfTheProduct()
        {
            InstallClient();
            var exe = Path.Combine(_root, "RalsaZo.Atlas.Client");
            // A copy of sleep under the client's process name gives a process that runs for 60
            // seconds and is listed by that name.
            File.Copy("/bin/sleep", exe);
            using (var process = Process.Start(exe, "60"))
            {
                // The pause lets the process start before the new wizard lists running tasks.
                Thread.Sleep(300);
                Start();
                Assert.IsType<WelcomeUninstallPageViewModel>(_wizard.CurrentPage);
                Next();
                var tasks = Assert.IsType<RunningTasksPageViewModel>(_wizard.CurrentPage);
                Assert.Contains("RalsaZo.Atlas.Client", tasks.AtlasTasks);
                // A running task leaves the page invalid, yet Next is enabled. Pressing it ends
                // the process and moves on to the uninstall page.
                Assert.False(tasks.IsValid);

                Next();

                Assert.True(process.HasExited);
                Assert.IsType<UninstallPageViewModel>(_wizard.CurrentPage);
            }
        }

        [Fact]
        public void SecondRun_UninstallWithRemoveSettings()
        {
            var folder = InstallClient();
            // This licence file sits among the settings that an uninstall with RemoveSettings is
            // expected to delete.
            var licence = Path.Combine(_root, "appdata", "selviza", "JetUploader", "Atlas.lic");
            Directory.CreateDirectory(Path.GetDirectoryName(licence));
            File.WriteAllText(licence, "licence");
            Start();
            // With the product installed, a new start shows only the uninstall welcome and
            // uninstall pages.
            Assert.Equal(new[] { "Welcome", "Uninstall" }, _wizard.Pages.Select(p => p.DisplayName));
            var welcome = Assert.IsType<WelcomeUninstallPageViewModel>(_wizard.CurrentPage);
            // Turning RemoveSettings on switches the welcome text to a warning that settings are
            // NOT preserved.
            welcome.RemoveSettings = true;
            Assert.Contains("NOT be preserved", welcome.WelcomeMessage2);
            Next();
            Assert.IsType<UninstallPageViewModel>(_wizard.CurrentPage);
            // On the uninstall page, Next is the UninstallCommand itself.
            Assert.Same(_wizard.UninstallCommand, _wizard.NextCommand);

            Next();

            // The command's worker uninstalls and then relaunches through WPF's Application, which Mono lacks,
            // so the JIT refuses it whole: its model step is run here as it would run there.
            Assert.False(_wizard.InstallerEnabled);
            // Passing true also removes settings: the folder and licence file go, and a new start
            // shows the fresh-install welcome page.
            _locator.SetupStatic.UninstallPreviousVersion(true);
            Assert.False(_locator.SetupStatic.IsCurrentlyInstalled);
            Assert.False(Directory.Exists(folder));
            Assert.False(File.Exists(licence));
            Assert.IsType<WelcomePageViewModel>(Start().CurrentPage);
        }

        [Fact]
        public void SettingsKeptFromAnEarlierInstall_PrefillTheChoicesAndSkipTheDestination()
        {
            var folder = Install(setupType => setupType.SetupTypeServer = true);
            // false keeps the settings, so the next start finds the earlier choices.
            _locator.SetupStatic.UninstallPreviousVersion(false);

            Start();

            // The kept settings prefill Server on the setup type page, reuse the old folder so no
            // destination page is shown, and set LaunchAMS on the finished page.
            Assert.Equal(new[] { "Welcome", "License", "Setup Type", "Install", "Completed" }, _wizard.Pages.Select(p => p.DisplayName));
            Assert.True(Assert.IsType<SetupTypePageViewModel>(_wizard.Pages[2]).SetupTypeServer);
            Assert.True(Assert.IsType<FinishedPageViewModel>(_wizard.Pages.Last()).LaunchAMS);
            Assert.Equal(folder, _locator.SetupStatic.DestinationFolder);
        }

        [Fact]
        public void RestartNeeded_ShowsItsOnePage()
        {
            // An earlier version's event source left in a log of its own (Mono's file-backed event log).
            var eventLog = Path.Combine(_root, "eventlog");
            // A source folder inside a log folder of its own, which the file-backed event log
            // reads as an event source registered under that log.
            Directory.CreateDirectory(Path.Combine(eventLog, "Atlas", "JetUploader"));
            // The local: prefix points Mono's event log at this folder, and Dispose restores the
            // earlier value.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + eventLog);

            Start();

            // The restart page is the only page, and its Next is the RestartCommand with the
            // caption Update and Restart.
            Assert.IsType<RestartRequiredPageViewModel>(Assert.Single(_wizard.Pages));
            Assert.Equal("Update and Restart", _wizard.NextCaption);
            Assert.Same(_wizard.RestartCommand, _wizard.NextCommand);
        }
    }
}
