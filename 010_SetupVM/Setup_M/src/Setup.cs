using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Exe;
using RalsaZo.Atlas.Common.ServiceConfig;
using WixSharp.UI;

namespace Setup_M
{
    /// <summary>
    /// The setup's model: the machine's state (installed product, setup ini, stale event-log sources,
    /// running product processes), the user's choices and the installer session over the product's package.
    /// One instance is shared through the container.
    /// </summary>
    public class Setup
    {
        const string PackageFile = "JetUploader.msi";
        const string SetupIniFile = "AtlasSetup.ini";
        const string IniSection = "Setup";
        const string ProcessPrefix = "RalsaZo.Atlas";
        const string ManagementStudioExe = "RalsaZo.Atlas.ManagementStudio.exe";
        const string ReadMeFile = "ReadMe.pdf";
        // The log AtlasEventLog writes to; a product source registered in another log is an earlier version's.
        const string EventLogName = "Application";

        /// <summary>
        /// Starts from the defaults, or from the choices of an earlier install when its setup ini exists.
        /// </summary>
        public Setup()
        {
            // The package ships beside this assembly (CodeBase: its place before any shadow copy).
            Installer = new GenericSetup(Path.Combine(Path.GetDirectoryName(new Uri(typeof(Setup).Assembly.CodeBase).LocalPath), PackageFile));
            DestinationFolder = Constant.DestinationFolder;
            if (!AtlasSetupIniFileExists) return;

            var ini = new AtlasSetupIni(SetupIniFileName);
            Enum.TryParse(ini.IniReadValue(IniSection, nameof(SelectedSetupType), nameof(SetupType.Unknown)), out SetupType setupType);
            SelectedSetupType = setupType;
            SetupUpgrade = ini.IniReadBoolValue(IniSection, nameof(SetupUpgrade));
            ManagementServiceHostName = ini.IniReadValue(IniSection, nameof(ManagementServiceHostName), ServiceConfigManagement.DefaultHost);
            ManagementServicePort = ini.IniReadIntValue(IniSection, nameof(ManagementServicePort), ServiceConfigManagement.DefaultPort);
            DestinationFolder = ini.IniReadValue(IniSection, nameof(DestinationFolder), DestinationFolder);
        }

        public GenericSetup Installer { get; }

        public SetupType SelectedSetupType { get; set; }
        public bool SetupUpgrade { get; set; }
        public string ManagementServiceHostName { get; set; }
        public int ManagementServicePort { get; set; }
        public string DestinationFolder { get; set; }

        public bool OnExitLaunchAMS { get; set; }
        public bool OnExitViewLog { get; set; }
        public bool OnExitViewReadMe { get; set; }

        public bool ServerInstall => SelectedSetupType == SetupType.Server || SelectedSetupType == SetupType.Demonstration;

        public bool IsCurrentlyInstalled => Installer.IsCurrentlyInstalled;

        public bool AtlasSetupIniFileExists => File.Exists(SetupIniFileName);

        /// <summary>
        /// An earlier version left its event sources in a log of its own; Windows moves them back to the
        /// Application log only after they are deleted and the machine restarted.
        /// </summary>
        public bool AtlasEventLogSourceExists => StaleEventLogSources().Any();

        /// <summary>Free bytes on the drive (mount) that holds the destination folder.</summary>
        public long SpaceAvailable
        {
            get
            {
                var folder = Path.GetFullPath(DestinationFolder);
                return DriveInfo.GetDrives().Where(d => d.IsReady && folder.StartsWith(d.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(d => d.RootDirectory.FullName.Length).First().AvailableFreeSpace;
            }
        }

        public long SpaceRequired => Installer.RequiredSpace;

        public long SpaceRemaining => SpaceAvailable - SpaceRequired;

        static string SetupIniFileName => Path.Combine(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.Common), SetupIniFile);

        /// <summary>Names of the running processes of the product (this setup excepted).</summary>
        public IEnumerable<string> AtlasProcessList() => AtlasProcesses().Select(ProcessName).ToList();

        public void AtlasProcessListKill()
        {
            var ids = new HashSet<int>();
            foreach (var process in AtlasProcesses())
            {
                try
                {
                    process.Kill();
                    ids.Add(process.Id);
                }
                catch (InvalidOperationException)
                {
                    // it ended on its own meanwhile
                }
            }
            // A killed process stays listed until the system has reaped it (Mono cannot wait for one it did not start).
            for (var waited = 0; waited < 10000 && AtlasProcesses().Any(p => ids.Contains(p.Id)); waited += 100)
                Thread.Sleep(100);
        }

        /// <summary>
        /// Removes the installed version and waits for it; with removeSettings also the licences and settings
        /// (the product's common and per-user data folders, the setup ini among them).
        /// </summary>
        public void UninstallPreviousVersion(bool removeSettings)
        {
            Installer.StartUninstall();
            if (!removeSettings) return;
            foreach (var location in new[] { AtlasFile.AtlasIOLocation.Common, AtlasFile.AtlasIOLocation.AppData })
            {
                var path = AtlasFile.GetPath(location);
                if (Directory.Exists(path)) Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// Keeps the choices in the setup ini and starts the installer with them; progress and completion
        /// come as the Installer's events.
        /// </summary>
        public void StartInstall()
        {
            var ini = new AtlasSetupIni(SetupIniFileName);
            ini.IniWriteValue(IniSection, nameof(SelectedSetupType), SelectedSetupType.ToString());
            ini.IniWriteValue(IniSection, nameof(SetupUpgrade), SetupUpgrade);
            ini.IniWriteValue(IniSection, nameof(ManagementServiceHostName), ManagementServiceHostName);
            ini.IniWriteValue(IniSection, nameof(ManagementServicePort), ManagementServicePort);
            ini.IniWriteValue(IniSection, nameof(DestinationFolder), DestinationFolder);

            var msiParams = $"INSTALLDIR=\"{DestinationFolder}\" SETUPTYPE={SelectedSetupType} SETUPUPGRADE={(SetupUpgrade ? 1 : 0)} " +
                            $"MANAGEMENTSERVICEHOSTNAME=\"{ManagementServiceHostName}\" MANAGEMENTSERVICEPORT={ManagementServicePort}";
            Task.Run(() => Installer.StartInstall(msiParams));
        }

        /// <summary>Deletes the earlier version's event sources and restarts the machine.</summary>
        public void UpdateRestart()
        {
            foreach (var source in StaleEventLogSources().ToList())
                EventLog.DeleteEventSource(source);
            CommandLine.Launch("shutdown.exe", "/r /t 0");
        }

        public void FinishedOptions()
        {
            if (OnExitLaunchAMS) CommandLine.Launch(Path.Combine(DestinationFolder, ManagementStudioExe));
            if (OnExitViewLog && Installer.LogFile != null) CommandLine.Launch(Installer.LogFile);
            if (OnExitViewReadMe) CommandLine.Launch(Path.Combine(DestinationFolder, ReadMeFile));
        }

        static IEnumerable<string> StaleEventLogSources() =>
            Enum.GetNames(typeof(AtlasEventLog.EventSource)).Where(s =>
                EventLog.SourceExists(s) && !EventLog.LogNameFromSourceName(s, ".").Equals(EventLogName, StringComparison.OrdinalIgnoreCase));

        static IEnumerable<Process> AtlasProcesses()
        {
            var self = Process.GetCurrentProcess().Id;
            return Process.GetProcesses().Where(p => p.Id != self && ProcessName(p).StartsWith(ProcessPrefix, StringComparison.OrdinalIgnoreCase));
        }

        static string ProcessName(Process process)
        {
            try
            {
                return process.ProcessName;
            }
            catch (InvalidOperationException)
            {
                return string.Empty; // ended while listed
            }
        }
    }
}
