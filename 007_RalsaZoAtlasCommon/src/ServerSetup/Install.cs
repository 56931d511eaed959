using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.ServiceConfig;

namespace RalsaZo.Atlas.ServerServiceLibrary.Resources
{
    /// <summary>
    /// Base of the installers: the service's files in its folder and its entry in the service
    /// control manager.
    /// </summary>
    public abstract class Install : IInstall
    {
        /// <summary>
        /// The service program of a data-platform group; its settings are in ConfigFilename.
        /// </summary>
        public class DataPlatformFiles
        {
            public DataPlatformGroup DataPlatformGroup { get; set; }

            public string ServiceFilename { get; set; }

            public string ConfigFilename => ServiceFilename + ".config";
        }

        public static readonly List<DataPlatformFiles> DataPlatformConfigs = new List<DataPlatformFiles>
        {
            new DataPlatformFiles { DataPlatformGroup = DataPlatformGroup.OData, ServiceFilename = "RalsaZo.Atlas.ServerWindowsService.exe" }
        };

        public static DataPlatformGroup ConfigDataPlatform(IServiceConfig serviceConfig)
        {
            return DataPlatforms.DataPlatformGroup(DataPlatforms.FromString(serviceConfig.DataPlatform));
        }

        /// <summary>
        /// Null for a group without a service program of its own.
        /// </summary>
        public static DataPlatformFiles DataPlatformConfig(DataPlatformGroup dataPlatformGroup)
        {
            return DataPlatformConfigs.FirstOrDefault(files => files.DataPlatformGroup.Equals(dataPlatformGroup));
        }

        public abstract void InstallService(IServiceConfig serverConfig, bool serviceStart = false);

        public abstract int UninstallService(IServiceConfig serviceConfig, bool removeClean = false);

        /// <summary>
        /// Saves the settings into the service folder and registers the service program there;
        /// a service already registered keeps its entry.
        /// </summary>
        public virtual void ServiceRegister(IServiceConfig serviceConfig)
        {
            var files = DataPlatformConfig(ConfigDataPlatform(serviceConfig)) ?? throw new NotSupportedException($"No service program for data platform '{serviceConfig.DataPlatform}'.");
            Config.Save(serviceConfig);
            if (!ServiceUtils.ServiceExists(serviceConfig))
                ServiceUtils.ServiceCreate(serviceConfig, Path.Combine(serviceConfig.ServicePath, files.ServiceFilename));
        }

        /// <summary>
        /// Stops and deletes the service, then deletes its files; a clean remove deletes the whole
        /// service folder. A service the service control manager does not know throws
        /// InvalidOperationException.
        /// </summary>
        protected int ServiceRemove(IServiceConfig serviceConfig, List<InstallFile> installFiles, bool removeClean)
        {
            ServiceUtils.ServiceDelete(serviceConfig);
            foreach (var installFile in installFiles)
                File.Delete(InstallFilePath(serviceConfig.ServicePath, installFile));
            if (removeClean && Directory.Exists(serviceConfig.ServicePath))
                Directory.Delete(serviceConfig.ServicePath, true);
            return 0;
        }

        public static void InstallFileWrite(string codePath, InstallFile installFile)
        {
            var filename = InstallFilePath(codePath, installFile);
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            File.WriteAllBytes(filename, installFile.Content.Compressed ? Compress.Process.Decompress(installFile.Content.Data) : installFile.Content.Data);
        }

        protected static InstallFile ResourceFile(string filename, string resourceName)
        {
            return new InstallFile(filename, new InstallFileContent(Encoding.UTF8.GetBytes(Properties.Resources.AtlasResourceString(resourceName)), false), null);
        }

        private static string InstallFilePath(string codePath, InstallFile installFile)
        {
            return Path.Combine(codePath, installFile.SubFolder ?? string.Empty, installFile.Filename);
        }
    }
}
