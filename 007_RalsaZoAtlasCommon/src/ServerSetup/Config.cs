/*
 * Loads and saves a service's settings, which are split between two files in its folder: identity
 * and diagnostics in the appSettings of the service program's exe.config, and everything else in
 * Config.xml, read through ConfigXmlOData. Load flattens both into one dictionary keyed by
 * IServiceConfig property names and builds the configuration with ServiceConfig.Create. Save
 * writes each value back to the file it belongs to. The exe.config is found through the install
 * data-platform table; when it is absent on save, it starts from an embedded template.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RalsaZo.Atlas.Common.ConfigXml;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.ServiceConfig;

namespace RalsaZo.Atlas.ServerServiceLibrary.Resources
{
    /// <summary>
    /// The settings of a service in its folder: the service's identity and diagnostics in the
    /// appSettings of its program's exe.config, the rest in Config.xml.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// The embedded exe.config template that Save starts from when the folder has none yet.
        /// </summary>
        private const string ExeConfigResource = "ManagementService_RalsaZo_Atlas_ManagementWindowsService_exe_config";

        /// <summary>
        /// Missing files give the defaults, so a folder that does not exist yet loads too.
        /// </summary>
        public static IServiceConfig Load(string servicePath)
        {
            // Takes the first known service program whose exe.config exists in the folder; with
            // none, no appSettings are read.
            var exeConfigFilename = Install.DataPlatformConfigs.Select(files => Path.Combine(servicePath, files.ConfigFilename)).FirstOrDefault(File.Exists);
            // Each add element becomes a key-to-value entry; two add elements with the same key
            // make ToDictionary throw.
            var properties = exeConfigFilename == null
                ? new Dictionary<string, string>()
                : AppSettings(XDocument.Load(exeConfigFilename)).ToDictionary(setting => (string)setting.Attribute("key"), setting => (string)setting.Attribute("value"));
            // A missing or empty DataPlatform defaults to OData, so a fresh folder loads as an
            // OData service.
            if (!properties.TryGetValue(nameof(IServiceConfig.DataPlatform), out var dataPlatform) || string.IsNullOrEmpty(dataPlatform))
                properties[nameof(IServiceConfig.DataPlatform)] = DataPlatform.OData.ToString();

            var configXml = new ConfigXmlOData(Path.Combine(servicePath, ConfigXml.ConfigFilename));
            // Config.xml values overwrite any appSettings entries of the same name; booleans and
            // the batch size go in as their ToString text.
            properties[nameof(IServiceConfig.AuthenticationRequired)] = configXml.AuthenticationRequired.ToString();
            properties[nameof(IServiceConfig.SaveCache)] = configXml.SaveCache.ToString();
            properties[nameof(IServiceConfig.LabelPath)] = configXml.LabelsLocation;
            properties[nameof(IServiceConfig.LicensingServerName)] = configXml.LicensingServerName;
            properties[nameof(IServiceConfig.LicensingServerPort)] = configXml.LicensingServerPort;
            properties[nameof(IServiceConfig.LicensingServerSpnIdentity)] = configXml.LicensingServerSpnIdentity;
            properties[nameof(IServiceConfig.SpnIdentity)] = configXml.SpnIdentity;
            properties[nameof(IServiceConfigOData.Url)] = configXml.Url;
            properties[nameof(IServiceConfigOData.ClientId)] = configXml.ClientId;
            properties[nameof(IServiceConfigOData.Authority)] = configXml.Authority;
            properties[nameof(IServiceConfigOData.Resource)] = configXml.Resource;
            properties[nameof(IServiceConfigOData.ReturnUrl)] = configXml.ReturnUrl;
            properties[nameof(IServiceConfigOData.UploadBatchSize)] = configXml.UploadBatchSize.ToString();

            var serviceConfig = ServiceConfig.Create(properties);
            serviceConfig.ServicePath = servicePath;
            // A configuration without a saved server name gets this machine's name, for example on
            // the first load of a new folder.
            if (string.IsNullOrEmpty(serviceConfig.ServerName))
                serviceConfig.ServerName = Environment.MachineName;
            // Logging is on only when the setting exists and parses as true; a missing or
            // unparsable value means off.
            serviceConfig.LoggingEnabled = properties.TryGetValue(AtlasLoggingConfig.AtlasAppSetting.Logging, out var logging) && bool.TryParse(logging, out var loggingEnabled) && loggingEnabled;
            // A missing log path leaves LogPath null.
            properties.TryGetValue(AtlasLoggingConfig.AtlasAppSetting.LoggingPath, out var logPath);
            serviceConfig.LogPath = logPath;
            return serviceConfig;
        }

        /// <summary>
        /// Writes the settings into the service folder, creating the files as needed.
        /// </summary>
        public static void Save(IServiceConfig serviceConfig)
        {
            Directory.CreateDirectory(serviceConfig.ServicePath);
            // The result is null for a data-platform group with no service program, and its
            // settings then go only to Config.xml.
            var files = Install.DataPlatformConfig(Install.ConfigDataPlatform(serviceConfig));
            if (files != null)
            {
                var exeConfigFilename = Path.Combine(serviceConfig.ServicePath, files.ConfigFilename);
                // An existing exe.config is updated in place and keeps its other content;
                // otherwise the embedded template is the starting point.
                var exeConfig = File.Exists(exeConfigFilename) ? XDocument.Load(exeConfigFilename) : XDocument.Parse(Properties.Resources.AtlasResourceString(ExeConfigResource));
                AppSettingSet(exeConfig, nameof(IServiceConfig.Id), serviceConfig.Id.ToString());
                AppSettingSet(exeConfig, nameof(IServiceConfig.InstanceName), serviceConfig.InstanceName);
                AppSettingSet(exeConfig, nameof(IServiceConfig.DataPlatform), serviceConfig.DataPlatform);
                AppSettingSet(exeConfig, nameof(IServiceConfig.ServerName), serviceConfig.ServerName);
                AppSettingSet(exeConfig, nameof(IServiceConfig.ServicePort), serviceConfig.ServicePort);
                AppSettingSet(exeConfig, nameof(IServiceConfig.UploadEnabled), serviceConfig.UploadEnabled.ToString());
                AppSettingSet(exeConfig, nameof(IServiceConfig.SecurityMode), serviceConfig.SecurityMode.ToString());
                AppSettingSet(exeConfig, nameof(IServiceConfig.CertificateSubjectName), serviceConfig.CertificateSubjectName);
                SaveDiagnostics(exeConfig, serviceConfig);
                exeConfig.Save(exeConfigFilename);
            }

            // The common settings are set for every configuration; the OData ones below are set
            // only when the configuration carries them.
            var configXml = new ConfigXmlOData(Path.Combine(serviceConfig.ServicePath, ConfigXml.ConfigFilename))
            {
                AuthenticationRequired = serviceConfig.AuthenticationRequired,
                SaveCache = serviceConfig.SaveCache,
                LabelsLocation = serviceConfig.LabelPath,
                LicensingServerName = serviceConfig.LicensingServerName,
                LicensingServerPort = serviceConfig.LicensingServerPort,
                LicensingServerSpnIdentity = serviceConfig.LicensingServerSpnIdentity,
                SpnIdentity = serviceConfig.SpnIdentity
            };
            if (serviceConfig is IServiceConfigOData serviceConfigOData)
            {
                configXml.Url = serviceConfigOData.Url;
                configXml.ClientId = serviceConfigOData.ClientId;
                configXml.Authority = serviceConfigOData.Authority;
                configXml.Resource = serviceConfigOData.Resource;
                configXml.ReturnUrl = serviceConfigOData.ReturnUrl;
                configXml.UploadBatchSize = serviceConfigOData.UploadBatchSize;
            }
            // Config.xml is written last, even when there was no exe.config to write.
            configXml.Save();
        }

        /// <summary>
        /// The diagnostics settings (logging on or off, log folder) in the appSettings of an
        /// exe.config.
        /// </summary>
        public static void SaveDiagnostics(XDocument exeConfig, IServiceConfig serviceConfig)
        {
            // The flag is stored as True or False text, which Load reads back with bool.TryParse.
            AppSettingSet(exeConfig, AtlasLoggingConfig.AtlasAppSetting.Logging, serviceConfig.LoggingEnabled.ToString());
            AppSettingSet(exeConfig, AtlasLoggingConfig.AtlasAppSetting.LoggingPath, serviceConfig.LogPath);
        }

        private static IEnumerable<XElement> AppSettings(XDocument exeConfig)
        {
            // A document without appSettings gives an empty sequence, so lookups find nothing
            // rather than fail.
            return exeConfig.Root?.Element("appSettings")?.Elements("add") ?? Enumerable.Empty<XElement>();
        }

        private static void AppSettingSet(XDocument exeConfig, string key, string value)
        {
            var setting = AppSettings(exeConfig).FirstOrDefault(add => ((string)add.Attribute("key")).Equals(key));
            if (setting == null)
            {
                // Creates the appSettings section when missing, then adds the add element with its
                // key, so a key can be set in any exe.config that has a root.
                if (exeConfig.Root.Element("appSettings") == null) exeConfig.Root.Add(new XElement("appSettings"));
                exeConfig.Root.Element("appSettings").Add(setting = new XElement("add", new XAttribute("key", key)));
            }
            // A null value is stored as an empty string, which Load reads back as empty, not null.
            setting.SetAttributeValue("value", value ?? string.Empty);
        }
    }
}
