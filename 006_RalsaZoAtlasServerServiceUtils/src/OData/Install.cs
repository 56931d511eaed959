/*
 * Installs the OData server service by writing its two settings files from embedded resources into
 * the service folder, then saving its settings and registering it through the base class.
 * Uninstall hands the same file list to the base's removal, so both paths name the same files.
 */
using System.Collections.Generic;
using System.IO;
using RalsaZo.Atlas.Common.ServiceConfig;
using RalsaZo.Atlas.ServerServiceLibrary.Resources;

namespace RalsaZo.Atlas.ServerServiceLibrary.OData.Resources
{
    /// <summary>
    /// Installer of the OData server service: its exe.config and Config.xml in the service folder
    /// (existing ones are kept), its settings and its registration.
    /// </summary>
    public class Install : ServerServiceLibrary.Resources.Install
    {
        private static List<InstallFile> InstallFiles(IServiceConfig serviceConfig)
        {
            return new List<InstallFile>
            {
                ResourceFile(DataPlatformConfig(ConfigDataPlatform(serviceConfig)).ConfigFilename, "ManagementService_RalsaZo_Atlas_ManagementWindowsService_exe_config"),
                ResourceFile(Common.ConfigXml.ConfigXml.ConfigFilename, "ManagementService_Config_xml")
            };
        }

        public override void InstallService(IServiceConfig serverConfig, bool serviceStart = false)
        {
            foreach (var installFile in InstallFiles(serverConfig))
            {
                // A file already in the folder is left as it is, so settings edited after an
                // earlier install survive a reinstall.
                if (!File.Exists(Path.Combine(serverConfig.ServicePath, installFile.Filename)))
                    InstallFileWrite(serverConfig.ServicePath, installFile);
            }
            // Runs after the files exist, because registering saves the settings into these same
            // files.
            ServiceRegister(serverConfig);
            if (serviceStart) ServiceUtils.ServiceStart(serverConfig);
        }

        public override int UninstallService(IServiceConfig serviceConfig, bool removeClean = false)
        {
            return ServiceRemove(serviceConfig, InstallFiles(serviceConfig), removeClean);
        }
    }
}
