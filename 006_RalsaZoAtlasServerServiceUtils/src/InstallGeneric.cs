/*
 * Installer for the Generic data platform group. Installing is refused, uninstalling removes the
 * service with no platform files, and FileWrite writes a named text resource to disk as ASCII
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RalsaZo.Atlas.Common.ServiceConfig;
using RalsaZo.Atlas.ServerServiceLibrary.Resources;

namespace RalsaZo.Atlas.ServerServiceUtils
{
    public class InstallGeneric : Install
    {
        public override void InstallService(IServiceConfig serverConfig, bool serviceStart = false)
        {
            // Any call fails, so setup and install commands that reach a Generic service collect
            // this message in ErrorMsg.
            throw new NotSupportedException("Installing a generic data platform service is not supported.");
        }

        /// <summary>
        /// Generic service instance: remove service. Return zero for success.
        /// </summary>
        public override int UninstallService(IServiceConfig serviceConfig, bool removeClean = false)
        {
            // The empty list means no platform-specific files are handled while the service is
            // removed.
            return ServiceRemove(serviceConfig, new List<InstallFile>(), removeClean);
        }

        public static void FileWrite(string codePath, string filename, string resourceName)
        {
            // ASCIIEncoding replaces each non-ASCII character in the resource text with '?'.
            InstallFileWrite(codePath, new InstallFile(filename, new InstallFileContent(new ASCIIEncoding().GetBytes(ServerServiceLibrary.Resources.Properties.Resources.AtlasResourceString(resourceName)),false), null));
        }
    }
}
