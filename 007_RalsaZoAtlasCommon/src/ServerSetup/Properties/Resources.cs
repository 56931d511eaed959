using System.IO;
using System.Linq;
using System.Resources;

namespace RalsaZo.Atlas.ServerServiceLibrary.Resources.Properties
{
    /// <summary>
    /// The texts of the files embedded from Properties/ManagementService, named as folder and file
    /// name with '_' for each '.', e.g. ManagementService_Config_xml.
    /// </summary>
    public static class Resources
    {
        public static string AtlasResourceString(string resourceName)
        {
            var assembly = typeof(Resources).Assembly;
            var manifestName = assembly.GetManifestResourceNames().FirstOrDefault(name => name.Replace('.', '_').Equals(resourceName))
                ?? throw new MissingManifestResourceException(resourceName);
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(manifestName)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
