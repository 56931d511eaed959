/*
 * Holds the serializable application settings (certificate subject, management service endpoint
 * and identity, channel security mode and logging options) and reads and writes them as one object
 * through AtlasFile in the Common location. The constructor fills in the local machine name and
 * the default management port, so a new instance points at this machine until changed. Load and
 * Save do no checking of their own.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.ServiceConfig;
using Serilog;
using Serilog.Events;

namespace RalsaZo.Atlas.Common.Config
{
    [DataContract(Namespace = AtlasPackagingHelper.Namespace)]
    public class ApplicationConfig
    {
        #region Data members

        [DataMember]
        public string CertificateSubjectName { get; set; }

        [DataMember]
        public int ManagementServicePort { get; set; }

        [DataMember]
        public string ManagementServiceServer { get; set; }

        private string _managementServiceSpnIdentity = string.Empty;
        [DataMember]
        public string ManagementServiceSpnIdentity
        {
            get
            {
                // A null value reads back as an empty string, so readers never get null even when
                // null was assigned or stored.
                return _managementServiceSpnIdentity ?? string.Empty;
            }
            set
            {
                _managementServiceSpnIdentity = value;
            }
        }

        [DataMember]
        public ChannelSecurityMode SecurityMode { get; set; }

        [DataMember]
        public Logging_ Logging { get; set; }

        #endregion

        public ApplicationConfig()
        {
            ManagementServiceServer = Environment.MachineName;
            ManagementServicePort = ServiceConfigManagement.DefaultPort;
        }

        /// <summary>
        /// Server and port joined by a colon, e.g. server "HOST01" with port 9000 gives
        /// "HOST01:9000".
        /// </summary>
        public string Description => $"{ManagementServiceServer}:{ManagementServicePort}";

        public static ApplicationConfig Load()
        {
            return AtlasFile.Load<ApplicationConfig>(AtlasFile.AtlasIOLocation.Common);
        }

        public void Save()
        {
            AtlasFile.Save(this, AtlasFile.AtlasIOLocation.Common);
        }

        /// <summary>
        /// Logging settings
        /// </summary>
        [DataContract(Namespace = AtlasPackagingHelper.Namespace)]
        public class Logging_
        {
            [DataMember]
            public bool Enabled { get; set; }

            [DataMember]
            public string Level { get; set; }

            [DataMember]
            public string Path { get; set; }
        }
    }
}
