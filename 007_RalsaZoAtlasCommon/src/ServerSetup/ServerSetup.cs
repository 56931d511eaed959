using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.ServiceConfig;
using RalsaZo.Atlas.ServerServiceLibrary.Resources;

namespace RalsaZo.Atlas.CommonSetup
{
    /// <summary>
    /// The setup INI of a silent server installation: sections Service1, Service2, ... one per
    /// service, each with its DataPlatform, the settings of IServiceConfig.IniWrite and its
    /// ServicePath.
    /// </summary>
    public class ServerSetup
    {
        public const string DefaultFilename = "ServerSetup.ini";

        private readonly AtlasSetupIni _setupIni;

        /// <summary>
        /// Without a file name the INI beside the program is used.
        /// </summary>
        public ServerSetup(string iniFilename)
        {
            _setupIni = new AtlasSetupIni(Path.GetFullPath(iniFilename ?? Path.Combine(ServiceUtils.CurrentPath(), DefaultFilename)));
            ServiceConfigs = FileExists ? Read().ToList() : new List<IServiceConfig>();
        }

        public bool FileExists => File.Exists(_setupIni.Filename);

        public List<IServiceConfig> ServiceConfigs { get; set; }

        private static string Section(int index) => "Service" + (index + 1);

        /// <summary>
        /// Reads sections until one has no DataPlatform.
        /// </summary>
        private IEnumerable<IServiceConfig> Read()
        {
            for (var index = 0; ; index++)
            {
                var dataPlatform = _setupIni.IniReadValue(Section(index), nameof(IServiceConfig.DataPlatform));
                if (dataPlatform.Length.Equals(0)) yield break;
                var serviceConfig = ServiceConfig.Create(new Dictionary<string, string> { { nameof(IServiceConfig.DataPlatform), dataPlatform } });
                serviceConfig.IniRead(_setupIni, Section(index));
                serviceConfig.ServicePath = _setupIni.IniReadValue(Section(index), nameof(IServiceConfig.ServicePath), Path.Combine(ServiceUtils.CurrentPath(), "Server", serviceConfig.InstanceName));
                yield return serviceConfig;
            }
        }

        /// <summary>
        /// Replaces the file with a section per service of ServiceConfigs.
        /// </summary>
        public void Write()
        {
            File.Delete(_setupIni.Filename);
            for (var index = 0; index < ServiceConfigs.Count; index++)
            {
                ServiceConfigs[index].IniWrite(_setupIni, Section(index));
                _setupIni.IniWriteValue(Section(index), nameof(IServiceConfig.ServicePath), ServiceConfigs[index].ServicePath);
            }
        }
    }
}
