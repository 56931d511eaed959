/*
 * Configuration for one service instance: connection settings, data platform name, server, service
 * and licensing endpoints, logging, upload and security options. IniRead and IniWrite read these
 * values from, and write them to, a named AtlasSetupIni section.
 */
using RalsaZo.Atlas.Common.PCL.Client;
using RalsaZo.Atlas.Common.PCL.ServiceType;
using System;

namespace RalsaZo.Atlas.Common.ServiceConfig
{
    public interface IServiceConfig
    {
        ConnectionSettings ConnectionSettings { get; set; }

        /// <summary>
        /// DataPlatform is held as a string, not as the DataPlatform enum.
        /// </summary>
        string DataPlatform { get; set; }

        Guid Id { get; set; }

        void IniRead(AtlasSetupIni iniFile, string section);

        void IniWrite(AtlasSetupIni iniFile, string section);

        string InstanceName { get; set; }

        string LabelPath { get; set; }

        string LicensingServerName { get; set; }

        string LicensingServerPort { get; set; }

        string LicensingServerSpnIdentity { get; set; }

        bool LoggingEnabled { get; set; }

        string LogPath { get; set; }

        string ServerName { get; set; }

        string ServerPath { get; set; }

        /// <summary>
        /// Service is write-only with no getter, so the value cannot be read back through this
        /// interface.
        /// </summary>
        Service Service { set; }

        string ServicePath { get; set; }

        string ServicePort { get; set; }

        bool UploadEnabled { get; set; }

        bool AuthenticationRequired { get; set; }

        bool SaveCache { get; set; }

        PCL.ChannelSecurityMode SecurityMode { get; set; }

        string CertificateSubjectName { get; set; }

        string SpnIdentity { get; set; }
    }
}
