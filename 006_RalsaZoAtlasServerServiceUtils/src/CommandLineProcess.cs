/*
 * Runs the utility's command-line commands from the constructor. It first loads the service config
 * from a servicepath argument or the current path. Name-and-value arguments (setupini,
 * removeclean) are handled before single-word commands such as serviceregister, install or
 * servicesremove, so flags are set before the commands that read them. Most failures are appended
 * to ErrorMsg, either by the command itself or by the constructor's outer catch, and the caller
 * reads ErrorMsg afterwards. Install and uninstall end the command loop.
 */
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.ServiceConfig;
using RalsaZo.Atlas.CommonSetup;
using RalsaZo.Atlas.ManagementServiceLibrary;
using RalsaZo.Atlas.ServerServiceLibrary.Resources;
using RalsaZo.Atlas.ServerServiceLibrary.Resources.Compress;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RalsaZo.Atlas.ServerServiceUtils
{
    /// <summary>
    /// Arguments, ArgumentsProcess and ErrorMsg are used here but come from the base class.
    /// </summary>
    public class CommandLineProcess : Common.CommandLineProcess
    {
        #region Processinstructions

        public CommandLineProcess(IEnumerable<string> arguments)
            : base(arguments)
        {
            // A servicepath value given as a two-part argument takes priority; if there is none,
            // ConfigPath returns null and the current path is used.
            var currentPath = ConfigPath() ?? ServiceUtils.CurrentPath();  //accomodate addition in Install mode where path doesn't exist
            var isSetupIni = false;
            var stopProcessing = false;
            // Stays false unless a removeclean argument sets it, and it is passed on to
            // servicesremove and uninstall.
            RemoveClean = false;

            try
            {
                // Loaded before any command runs, so that CacheClear and the save after setupini
                // have a config to work on.
                ServiceConfig = Config.Load(currentPath);
                ArgumentsProcess();

                // Parameter holds the parts of one argument; two parts form a name and value pair
                // such as setupini plus a filename.
                foreach (var argument in Arguments.Where(a => a.Parameter.Length.Equals(2)))
                {
                    // Arguments with two parameters
                    AtlasEventLog.Write("RalsaZo.Atlas.ServerServiceUtils.CommandLineProcess '" + argument + "'", AtlasEventLog.EventType.Information, AtlasEventLog.EventSource.Application);
                    switch (argument.Parameter[0])
                    {
                        case "setupini":
                            // Installs and starts every service listed in the file; the flag makes
                            // the loaded config get saved after all commands.
                            SetupIniRead(argument.Parameter[1]);
                            isSetupIni = true;
                            break;
                            case "removeclean":
                            // Any value bool.TryParse rejects, for example "yes", gives false.
                            RemoveClean = BoolParse(argument.Parameter[1]);
                            break;
                    }
                }

                // Runs after the two-part loop, so RemoveClean already holds its final value when
                // servicesremove or uninstall read it.
                foreach (var argument in Arguments.Where(a => a.Parameter.Length.Equals(1)))
                {
                    // Arguments with one parameter
                    AtlasEventLog.Write("RalsaZo.Atlas.ServerServiceUtils.CommandLineProcess '" + argument + "'", AtlasEventLog.EventType.Information, AtlasEventLog.EventSource.Application);
                    switch (argument.Parameter[0])
                    {
                        case "decompressfile":
                            // The command is skipped unless exactly three arguments were given;
                            // the second and third, in string form, are passed on.
                            if (!Arguments.Count.Equals(3)) continue;
                            Process.DecompressFile(Arguments.ToList()[1].ToString(), Arguments.ToList()[2].ToString());
                            break;
                        case "managementservicebackuppath":
                            ManagementServiceBackupPathCreateDirectory();
                            break;
                        case "serviceslist":
                            ServicesList();
                            break;
                        case "serviceregister":
                            // Passes the raw arguments, because ServiceConfig.Create builds the
                            // new service's config from them.
                            ServicesRegister(arguments);
                            break;
                        case "servicesremove":
                            ServicesRemove(RemoveClean);
                            break;
                        case "install":
                            Install(arguments);
                            // After install or uninstall, any remaining single-word commands are
                            // skipped.
                            stopProcessing = true;
                            break;
                        case "uninstall":
                            Uninstall(arguments);
                            stopProcessing = true;
                            break;
                    }

                    if (stopProcessing)
                        break;
                }

                // The config loaded at the start is saved only when setupini was given and loading
                // produced a config.
                if (isSetupIni && ServiceConfig != null) Config.Save(ServiceConfig);
                // Errors collected by the commands are logged once, together, here.
                if (!ErrorMsg.Length.Equals(0)) AtlasEventLog.Write(ErrorMsg.ToString(), AtlasEventLog.EventType.Error, AtlasEventLog.EventSource.Application);
            }
            catch (Exception ex)
            {
                // Any exception a command did not catch ends processing here; appending it to
                // ErrorMsg makes Main return a nonzero exit code.
                var msg = "ServerServiceUtils.CommandLineProcess Exception:" + ex.Message;
                AtlasEventLog.Write(msg, ex, AtlasEventLog.EventType.Error);
                ErrorMsg.Append(msg);
            }
        }

        #endregion

        #region Methods

        IServiceConfig ServiceConfig { get; set; }

        bool RemoveClean { get; set; }

        /// <summary>
        /// TryParse leaves result false on failure, so null, empty or invalid text gives false,
        /// while "true" in any letter case gives true.
        /// </summary>
        static bool BoolParse(string value)
        {
            bool.TryParse(value, out var result);
            return result;
        }

        void ManagementServiceBackupPathCreateDirectory()
        {
            ManagementService.BackupPathCreateDirectory();
        }

        /// <summary>
        /// Missing config files are written only when the service is OData. Existing files are
        /// never overwritten.
        /// </summary>
        void ServicesRegister(IEnumerable<string> arguments)
        {
            try
            {
                var serverConfig = Common.ServiceConfig.ServiceConfig.Create(arguments);

                // True only when the DataPlatform string matches the OData enum name exactly,
                // because string.Equals compares ordinally and case-sensitively.
                var dpODTV4 = serverConfig.DataPlatform.Equals(DataPlatform.OData.ToString());
                // Works out the platform's config file name, which is used both for the existence
                // check and for the diagnostics update below.
                var configDataPlatform = ServerServiceLibrary.Resources.Install.DataPlatformConfig(ServerServiceLibrary.Resources.Install.ConfigDataPlatform(serverConfig));
                if (dpODTV4)
                {
                    // write exe config file
                    if (!File.Exists(Path.Combine(serverConfig.ServicePath, configDataPlatform.ConfigFilename)))
                        InstallGeneric.FileWrite(serverConfig.ServicePath, configDataPlatform.ConfigFilename, "ManagementService_RalsaZo_Atlas_ManagementWindowsService_exe_config");

                    // write config.xml file
                    if (!File.Exists(Path.Combine(serverConfig.ServicePath, "Config.xml")))
                        InstallGeneric.FileWrite(serverConfig.ServicePath, "Config.xml", "ManagementService_Config_xml");
                }

                //register service
                Installer.ServiceInstaller(serverConfig).ServiceRegister(serverConfig);
                // Runs after registration. The exists check skips the update if the exe config
                // file is not there.
                if (dpODTV4)
                {
                    // write appSettings section with diagnostics into exe.config file
                    var curConfigFilename = Path.Combine(serverConfig.ServicePath, configDataPlatform.ConfigFilename);
                    if (File.Exists(curConfigFilename))
                    {
                        // The whole document is loaded, changed in memory by SaveDiagnostics and
                        // written back to the same file.
                        var curConfigDoc = XDocument.Load(curConfigFilename);
                        Config.SaveDiagnostics(curConfigDoc, serverConfig);
                        curConfigDoc.Save(curConfigFilename);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are collected rather than thrown, so later commands still run.
                ErrorMsg.Append(ex.Message);
            }
        }

        void Uninstall(IEnumerable<string> arguments)
        {
            try
            {
                var serverConfig = Common.ServiceConfig.ServiceConfig.Create(arguments);
                // RemoveClean comes from the removeclean argument, which was handled in the first
                // loop.
                Installer.ServiceInstaller(serverConfig).UninstallService(serverConfig, RemoveClean);
            }
            catch (Exception ex)
            {
                ErrorMsg.Append(ex.Message);
            }
        }

        void Install(IEnumerable<string> arguments)
        {
            try
            {
                InstallService(Common.ServiceConfig.ServiceConfig.Create(arguments));
            }
            catch (Exception ex)
            {
                ErrorMsg.Append(ex.Message);
            }
        }

        /// <summary>
        /// A missing file only logs a warning, and exceptions here are logged but not added to
        /// ErrorMsg; failures inside InstallService are still collected there.
        /// </summary>
        protected override void SetupIniRead(string filename)
        {
            try
            {
                var setup = new ServerSetup(filename);
                if (setup.FileExists)
                {
                    foreach (var serviceConfig in setup.ServiceConfigs)
                    {
                        InstallService(serviceConfig);
                    }
                }
                else
                    AtlasEventLog.Write($"ServerServiceUils.CommandLineProcess.SetupIniRead: File '{filename}' not found.", AtlasEventLog.EventType.Warning, AtlasEventLog.EventSource.Application);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write($"ServerServiceUils.CommandLineProcess.SetupIniRead: Exception {ex.Message}. \n{ex.InnerException}", AtlasEventLog.EventType.Error, AtlasEventLog.EventSource.Application);
            }
        }

        /// <summary>
        /// Steps run in order: install, save the config, start the service. A failure skips the
        /// remaining steps for this service only, and its message is collected.
        /// </summary>
        void InstallService(IServiceConfig serviceConfig)
        {
            try
            {
                Installer.ServiceInstaller(serviceConfig).InstallService(serviceConfig);
                Config.Save(serviceConfig);
                ServiceUtils.ServiceStart(serviceConfig);
            }
            catch (Exception ex)
            {
                ErrorMsg.Append(ex.Message);
            }
        }

        /// <summary>
        /// Writes every service config known to ServiceUtils into a setup ini; iniFilename may be
        /// null and is handed to ServerSetup as is.
        /// </summary>
        protected override void SetupIniWrite(string iniFilename = null)
        {
            Console.WriteLine("SetupIniWrite");
            try
            {
                new ServerSetup(iniFilename)
                {
                    ServiceConfigs = ServiceUtils.ServiceConfigs.ToList()
                }.Write();
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write($"ServerServiceUtils.SetupIniWrite: Exception {ex.Message}. \n{ex.InnerException}", AtlasEventLog.EventType.Error, AtlasEventLog.EventSource.Application);
            }
        }

        static void ServicesList()
        {
            try
            {
                // The count covers all services, while the list below shows only those whose
                // ServerName is this machine.
                Console.WriteLine($"{ServiceUtils.ServiceConfigs.Count()} services");
                foreach (var serviceConfig in ServiceUtils.ServiceConfigs.Where(s => s.ServerName.Equals(Environment.MachineName)))
                    Console.WriteLine(serviceConfig.InstanceName + " " + serviceConfig.ServicePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message ?? "");
            }
        }

        /// <summary>
        /// Removes each service registered for this machine, then deletes the Labels folder under
        /// the current path.
        /// </summary>
        static void ServicesRemove(bool removeClean = false)
        {
            foreach (var serviceConfig in ServiceUtils.ServiceConfigs.Where(s => s.ServerName.Equals(Environment.MachineName)))
                ServicesRemoveConfig(serviceConfig, removeClean);

            //remove Label folder
            try
            {
                // A missing folder makes the recursive delete throw; this is logged as information
                // and does not stop the command.
                Installer.LabelsRemove(ServiceUtils.CurrentPath());
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write($"ServerServiceApp.ServicesRemove Error removing labels: {ex.Message}", AtlasEventLog.EventType.Information, AtlasEventLog.EventSource.Application);
            }
        }

        static void ServicesRemoveConfig(IServiceConfig serviceConfig, bool removeClean = false)
        {
            try
            {
                // Only InvalidOperationException is caught here. Any other exception leaves
                // ServicesRemove and reaches the constructor's outer catch.
                Installer.ServiceInstaller(serviceConfig).UninstallService(serviceConfig, removeClean);
            }
            catch (InvalidOperationException ex)
            {
                AtlasEventLog.Write($"ServerServiceApp.ServicesRemoveConfig Error: {ex.Message}", AtlasEventLog.EventType.Information, AtlasEventLog.EventSource.Application);
            }
        }

        protected override void CacheClear()
        {
            // Uses the ServiceConfig loaded in the constructor.
            ServiceUtils.CacheDelete(ServiceConfig);
        }

        #endregion

        #region Methodparameters

        string ConfigPath()
        {
            // Returns the value of the first servicepath pair, or null if there is none.
            return Arguments.Where(argument => argument.Parameter.Length.Equals(2) && argument.Parameter[0].Equals("servicepath")).Select(argument => argument.Parameter[1]).FirstOrDefault();
        }

        #endregion
    }
}
