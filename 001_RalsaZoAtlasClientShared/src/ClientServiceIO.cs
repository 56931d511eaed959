/*
 * Deletes the client's cache files through AtlasFile and finds the folder that holds the executing
 * assembly.
 */
using System.IO;
using System.Reflection;
using RalsaZo.Atlas.Common;


namespace RalsaZo.Atlas.Client.Shared
{
    public static class ClientServiceIO
    {

        public static void ClearCache()
        {
            AtlasFile.Delete(string.Format("Cache\\{0}.cache", "*"));
        }

        public static void ClearIndividualServiceCacheFile(string serviceId)
        {
            AtlasFile.Delete(string.Format("Cache\\{0}.cache", serviceId));
        }

        public static string GetClientInstallationFolder()
        {
            string coreFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // A leading file:\ prefix is six characters long and is cut off, so file:\C:\App
            // becomes C:\App.
            if (coreFolder.Substring(0, 6).Equals(@"file:\"))
            {
                coreFolder = coreFolder.Substring(6);
            }
            return coreFolder;
        }
    }
}
