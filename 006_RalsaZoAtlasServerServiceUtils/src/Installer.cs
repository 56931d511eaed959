/*
 * Picks the IInstall implementation that matches a service's data platform group, and deletes the
 * Labels folder under a server path.
 */
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.ServiceConfig;
using RalsaZo.Atlas.ServerServiceLibrary.Resources;
using System;
using System.IO;

namespace RalsaZo.Atlas.ServerServiceUtils
{
    public class Installer
    {
        #region Functions

        public static IInstall ServiceInstaller(IServiceConfig serviceConfig)
        {
            IInstall installServiceData = null;
            // A null config, or a DataPlatform string that Enum.TryParse cannot match (the match
            // is case-sensitive), returns null instead of an installer.
            if (serviceConfig != null && Enum.TryParse(serviceConfig.DataPlatform, out DataPlatform dataPlatform))
            {
                // Several data platforms can map to one group; the group, not the platform,
                // decides which installer is created.
                var dataPlatformGroup = DataPlatforms.DataPlatformGroup(dataPlatform);
                switch (dataPlatformGroup)
                {
                    case DataPlatformGroup.OData:
                        return new ServerServiceLibrary.OData.Resources.Install();
                    case DataPlatformGroup.Generic:
                        return new InstallGeneric();
                    default:
                        // A group other than OData or Generic throws, naming the platform in the
                        // message.
                        throw new Exception($"ServiceInstaller: Installer not found for DataPlatform '{dataPlatform}'");
                }
            }
            return installServiceData;
        }

        public static void LabelsRemove(string serverPath)
        {
            var path = Path.Combine(serverPath, "Labels");
            AtlasEventLog.Write($"ServerServiceUtils.Installer.LabelsRemove '{path}'", AtlasEventLog.EventType.Information, AtlasEventLog.EventSource.Application);
            // Deletes recursively; if the folder does not exist, Directory.Delete throws
            // DirectoryNotFoundException.
            Directory.Delete(path, true);
        }

        #endregion
    }
}
