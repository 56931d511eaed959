using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Common.ServiceConfig
{
    /// <summary>
    /// Builds the config of a service from "Name=value" settings, e.g. from the command line.
    /// </summary>
    public static class ServiceConfig
    {
        /// <summary>
        /// Arguments without '=' are commands and are skipped; the first of a name wins. The
        /// service folder is the servicepath setting, else Server\InstanceName under the program.
        /// </summary>
        public static IServiceConfig Create(IEnumerable<string> arguments)
        {
            var properties = arguments.Where(argument => argument.Contains("=")).Select(argument => argument.Split(new[] { '=' }, 2))
                .GroupBy(setting => setting[0]).ToDictionary(group => group.Key, group => group.First()[1]);
            var serviceConfig = Create(properties);
            serviceConfig.ServicePath = properties.TryGetValue("servicepath", out var servicePath)
                ? servicePath
                : Path.Combine(AtlasCommon.CurrentPath(), "Server", serviceConfig.InstanceName ?? string.Empty);
            return serviceConfig;
        }

        /// <summary>
        /// The DataPlatform setting names the platform (any case); a missing or unknown one throws.
        /// </summary>
        public static IServiceConfig Create(IDictionary<string, string> properties)
        {
            properties.TryGetValue(nameof(IServiceConfig.DataPlatform), out var name);
            if (!Enum.TryParse(name, true, out DataPlatform dataPlatform) || !Enum.IsDefined(typeof(DataPlatform), dataPlatform))
                throw new ArgumentException($"Unknown data platform '{name}'.");
            return new ServiceConfigOData(properties, dataPlatform);
        }
    }
}
