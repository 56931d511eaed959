/*
 * Abstract base for configured services. It is serialized as a data contract that registers
 * ODataService as a known subtype and tracks references to shared objects such as Server. It
 * carries identity, port, platform, credentials, licensing and security settings. InstanceName
 * resolves a placeholder to the data platform name and seeds Alias on first assignment, and
 * AreEqual compares instance names ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL.Client;

namespace RalsaZo.Atlas.Common.PCL.ServiceType
{
    [DataContract(Namespace = "http://www.selviza.com/JetUploader10", IsReference = true)]
    [KnownType(typeof(ODataService))]
    public abstract class Service
    {
        private string _instanceName;
        private string _spnIdentity = string.Empty;

        protected Service()
        {
            ConnectionSettings = new ConnectionSettings();
        }

        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string InstanceName
        {
            // The token "{SERVERSERVICEINSTANCE}" stands for the service's own DataPlatform, so it
            // reads back as that enum value's name. Any other value, including null, is returned
            // unchanged.
            get
            {
                if (_instanceName == null || !_instanceName.Equals("{SERVERSERVICEINSTANCE}"))
                {
                    return _instanceName;
                }
                return DataPlatform.ToString();
            }
            set
            {
                // Alias takes the value only while InstanceName and Alias are both still empty, so
                // a later rename leaves Alias alone.
                if (string.IsNullOrEmpty(_instanceName) && string.IsNullOrEmpty(Alias))
                {
                    Alias = value;
                }
                _instanceName = value;
            }
        }

        [DataMember]
        public int Port { get; set; }
        [DataMember]
        public bool EnableLogging { get; set; }
        [DataMember]
        public bool EnableUpload { get; set; }
        [DataMember]
        public DataPlatform DataPlatform { get; set; }
        [DataMember]
        public string BackendServerName { get; set; }
        [DataMember]
        public string Domain { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public string LicenseKey { get; set; }
        [DataMember]
        public bool Activated { get; set; }
        [DataMember]
        public string LicenseError { get; set; }
        [DataMember]
        public Server Server { get; set; }
        [DataMember]
        public List<Guid> UserGroups { get; set; }
        [DataMember]
        public ChannelSecurityMode SecurityMode { get; set; }
        [DataMember]
        public string CertSubjectName { get; set; }

        [DataMember]
        public string SpnIdentity
        {
            // DataContractSerializer does not run field initializers, so a deserialized service
            // may hold null here; the getter still returns an empty string.
            get { return _spnIdentity ?? string.Empty; }
            set { _spnIdentity = value; }
        }

        [DataMember]
        public ConnectionSettings ConnectionSettings { get; set; }
        [DataMember]
        public bool AuthenticationRequired { get; set; }
        [DataMember]
        public string Alias { get; set; }

        public virtual bool CanManualJoin => true;

        public virtual bool CanUploadManualJoin => false;

        [DataMember]
        public bool SaveCache { get; set; }

        /// <summary>
        /// InstanceName must not be null. The comparison uses the current culture and ignores case.
        /// </summary>
        public bool AreEqual(string instanceName)
        {
            return InstanceName.Equals(instanceName, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
