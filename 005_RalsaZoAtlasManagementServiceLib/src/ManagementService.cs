using System.IO;
using RalsaZo.Atlas.Common;

namespace RalsaZo.Atlas.ManagementServiceLibrary
{
    /// <summary>
    /// Folders of the management service on this machine.
    /// </summary>
    public static class ManagementService
    {
        /// <summary>
        /// Where the management service's archive file sets are backed up to and restored from:
        /// Backup in the product's common application data.
        /// </summary>
        public static string BackupPath => Path.Combine(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.Common), "Backup");

        public static void BackupPathCreateDirectory()
        {
            Directory.CreateDirectory(BackupPath);
        }
    }
}
