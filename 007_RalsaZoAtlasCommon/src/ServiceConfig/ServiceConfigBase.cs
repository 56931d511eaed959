/*
 * Holds the settings shared by every kind of service configuration, fills them from a string
 * dictionary, an INI section or a Service object, writes them back to INI, and exposes them to
 * data-contract serialization. The dictionary constructor first runs the parameterless one for
 * defaults, then overwrites fields through the Property*Get helpers. Those helpers fall back to
 * null, false, Guid.Empty or a given default when a key is missing or unparsable. IniRead and
 * IniWrite are paired: connection limits are written only when they differ from their defaults,
 * and IniRead restores those same defaults for absent keys. Subclasses add their own fields by
 * overriding Service, IniRead and IniWrite and calling ServiceBase and the base methods first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.ConfigXml;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Client;
using RalsaZo.Atlas.Common.PCL.ServiceType;

namespace RalsaZo.Atlas.Common.ServiceConfig
{
    [DataContract(Namespace = "http://www.selviza.com/JetUploader10")]
    public abstract class ServiceConfigBase : IServiceConfig
    {
        public static int DefaultPort = 6306;
        private const string ParameterFormat = "{0}=\"{1}\" ";
        private string _dataPlatform = "AX2009";
        /// <summary>
        /// Source for the Property*Get helpers; only the dictionary constructor sets it, otherwise
        /// Properties creates an empty one on first use.
        /// </summary>
        private IDictionary<string, string> _properties;
        private ConnectionSettings _connectionSettings;

        /// <summary>
        /// Write-only; each subclass casts the value to its own Service type and copies it, calling
        /// ServiceBase first for the shared fields, as the OData subclass does.
        /// </summary>
        public abstract Service Service { set; }

        [DataMember]
        public string SpnIdentity { get; set; } = string.Empty;

        private Guid _id = Guid.Empty;

        /// <summary>
        /// Defaults for a configuration built from nothing. The dictionary constructor runs this
        /// first and then overwrites most of these values.
        /// </summary>
        protected ServiceConfigBase()
        {
            ServerPath = string.Empty;
            ServicePath = string.Empty;
            ConnectionSettings = new ConnectionSettings();
            SaveCache = true;
            SecurityMode = ChannelSecurityMode.ActiveDirectory;
            CertificateSubjectName = string.Empty;
        }

        protected ServiceConfigBase(IDictionary<string, string> properties, DataPlatform dataPlatform) : this()
        {
            _properties = properties;
            DataPlatform = dataPlatform.ToString();
            Id = PropertyGuidGet("Id");
            InstanceName = PropertyStringGet("InstanceName");
            LabelPath = PropertyStringGet("LabelPath");
            LicensingServerName = PropertyStringGet("LicensingServerName");
            LicensingServerPort = PropertyStringGet("LicensingServerPort");
            LicensingServerSpnIdentity = PropertyStringGet("LicensingServerSpnIdentity");
            LoggingEnabled = PropertyBoolGet("LoggingEnabled");
            ServerName = PropertyStringGet("ServerName");
            ServicePort = PropertyStringGet("ServicePort");
            UploadEnabled = PropertyBoolGet("UploadEnabled");
            AuthenticationRequired = PropertyBoolGet("AuthenticationRequired");
            // Replaces the true set by the parameterless constructor: a missing or unparsable
            // SaveCache key gives false here.
            SaveCache = PropertyBoolGet("SaveCache");
            // If the text is missing or not a member name, TryParse fails and leaves the enum's
            // zero value, which replaces the ActiveDirectory default set earlier; numeric text
            // such as "1" also parses.
            Enum.TryParse(PropertyStringGet("SecurityMode"), out ChannelSecurityMode securityMode);
            SecurityMode = securityMode;
            CertificateSubjectName = PropertyStringGet("CertificateSubjectName");
            SpnIdentity = PropertyStringGet("SpnIdentity");
        }

        [DataMember]
        public Guid Id
        {
            // An empty id is replaced on first read by a new GUID that is stored, so later reads
            // return the same value; assigning Guid.Empty makes the next read generate a different
            // one. Example: a dictionary with no Id key yields Guid.Empty in the constructor, and
            // the first read of Id, such as in IniWrite, fixes a fresh GUID.
            get
            {
                if (_id.Equals(Guid.Empty))
                {
                    return _id = Guid.NewGuid();
                }
                return _id;
            }
            set => _id = value;
        }

        [DataMember]
        public string ServerName { get; set; }

        [DataMember]
        public string ServerPath { get; set; }

        [DataMember]
        public string InstanceName { get; set; }

        [DataMember]
        public string LicensingServerName { get; set; }

        [DataMember]
        public string LicensingServerPort { get; set; }

        [DataMember]
        public string LicensingServerSpnIdentity { get; set; }

        [DataMember]
        public bool LoggingEnabled { get; set; }

        [DataMember]
        public bool UploadEnabled { get; set; }

        [DataMember]
        public string LogPath { get; set; }

        [DataMember]
        public string LabelPath { get; set; }

        [DataMember]
        public string ServicePath { get; set; }

        [DataMember]
        public string ServicePort { get; set; }

        [DataMember]
        public bool AuthenticationRequired { get; set; }

        [DataMember]
        public bool SaveCache { get; set; }

        /// <summary>
        /// An empty stored value reads back as "Ax2009". The getter reads Length, so the field must
        /// not be set to null.
        /// </summary>
        [DataMember]
        public string DataPlatform { get => (_dataPlatform.Length.Equals(0) ? "Ax2009" : _dataPlatform); set => _dataPlatform = value; }

        /// <summary>
        /// Never returns null: after a null assignment the next read creates fresh default
        /// settings.
        /// </summary>
        [DataMember]
        public ConnectionSettings ConnectionSettings { get => _connectionSettings ?? (_connectionSettings = new ConnectionSettings()); set => _connectionSettings = value; }

        [DataMember]
        public ChannelSecurityMode SecurityMode { get; set; }

        [DataMember]
        public string CertificateSubjectName { get; set; }

        /// <summary>
        /// Id is required: Guid.Parse throws unless the section holds a valid GUID under Id, and
        /// then nothing else is read. Other keys fall back to the defaults given, for example this
        /// machine's name for ServerName and LicensingServerName and true for
        /// AuthenticationRequired. Keys read with no default take whatever IniReadValue returns for
        /// a missing key.
        /// </summary>
        public virtual void IniRead(AtlasSetupIni iniFile, string section)
        {
            Id = Guid.Parse(iniFile.IniReadValue(section, "Id"));
            InstanceName = iniFile.IniReadValue(section, "InstanceName");
            LabelPath = iniFile.IniReadValue(section, "LabelPath");
            LicensingServerName = iniFile.IniReadValue(section, "LicensingServerName", Environment.MachineName);
            LicensingServerPort = iniFile.IniReadValue(section, "LicensingServerPort", ServiceConfigManagement.DefaultPort.ToString());
            LicensingServerSpnIdentity = iniFile.IniReadValue(section, "LicensingServerSpnIdentity", string.Empty);
            LoggingEnabled = iniFile.IniReadBoolValue(section, "LoggingEnabled", false);
            ServerName = iniFile.IniReadValue(section, "ServerName", Environment.MachineName);
            ServicePort = iniFile.IniReadValue(section, "ServicePort");
            UploadEnabled = iniFile.IniReadBoolValue(section, "UploadEnabled", false);
            AuthenticationRequired = iniFile.IniReadBoolValue(section, "AuthenticationRequired", true);
            SaveCache = iniFile.IniReadBoolValue(section, "SaveCache", true);
            // Same zero-value fallback as in the dictionary constructor when the stored text does
            // not parse.
            Enum.TryParse(iniFile.IniReadValue(section, "SecurityMode", "ActiveDirectory"), out ChannelSecurityMode securityMode);
            SecurityMode = securityMode;
            CertificateSubjectName = iniFile.IniReadValue(section, "CertificateSubjectName", string.Empty);
            SpnIdentity = iniFile.IniReadValue(section, "SpnIdentity", string.Empty);
            // Each limit falls back to its ConnectionSettings default when absent, which matches
            // IniWrite leaving out values equal to the default.
            ConnectionSettings.CloseTimeout = iniFile.IniReadTimeSpanValue(section, "CloseTimeout", ConnectionSettings.DefaultCloseTimeout);
            ConnectionSettings.OpenTimeout = iniFile.IniReadTimeSpanValue(section, "OpenTimeout", ConnectionSettings.DefaultOpenTimeout);
            ConnectionSettings.SendTimeout = iniFile.IniReadTimeSpanValue(section, "SendTimeout", ConnectionSettings.DefaultSendTimeout);
            ConnectionSettings.ReceiveTimeout = iniFile.IniReadTimeSpanValue(section, "ReceiveTimeout", ConnectionSettings.DefaultReceiveTimeout);
            ConnectionSettings.UploadTimeout = iniFile.IniReadTimeSpanValue(section, "UploadTimeout", ConnectionSettings.DefaultUploadTimeout);
            ConnectionSettings.MaxBufferPoolSize = iniFile.IniReadLongValue(section, "MaxBufferPoolSize", ConnectionSettings.DefaultMaxBufferPoolSize);
            ConnectionSettings.MaxBufferSize = iniFile.IniReadIntValue(section, "MaxBufferSize", ConnectionSettings.DefaultMaxBufferSize);
            ConnectionSettings.MaxReceivedMessageSize = iniFile.IniReadLongValue(section, "MaxReceivedMessageSize", ConnectionSettings.DefaultMaxReceivedMessageSize);
            ConnectionSettings.ReaderQuotasMaxDepth = iniFile.IniReadIntValue(section, "ReaderQuotasMaxDepth", ConnectionSettings.DefaultReaderQuotasMaxDepth);
            ConnectionSettings.ReaderQuotasMaxStringContentLength = iniFile.IniReadIntValue(section, "ReaderQuotasMaxStringContentLength", ConnectionSettings.DefaultReaderQuotasMaxStringContentLength);
            ConnectionSettings.ReaderQuotasMaxArrayLength = iniFile.IniReadIntValue(section, "ReaderQuotasMaxArrayLength", ConnectionSettings.DefaultReaderQuotasMaxArrayLength);
            ConnectionSettings.ReaderQuotasMaxBytesPerRead = iniFile.IniReadIntValue(section, "ReaderQuotasMaxBytesPerRead", ConnectionSettings.DefaultReaderQuotasMaxBytesPerRead);
            ConnectionSettings.ReaderQuotasMaxNameTableCharCount = iniFile.IniReadIntValue(section, "ReaderQuotasMaxNameTableCharCount", ConnectionSettings.DefaultReaderQuotasMaxNameTableCharCount);
        }

        /// <summary>
        /// Every scalar setting is written on each call, with bools written as "True" or "False".
        /// Reading Id here generates and stores a GUID if none was set.
        /// </summary>
        public virtual void IniWrite(AtlasSetupIni iniFile, string section)
        {
            iniFile.IniWriteValue(section, "DataPlatform", DataPlatform);
            iniFile.IniWriteValue(section, "Id", Id.ToString());
            iniFile.IniWriteValue(section, "InstanceName", InstanceName);
            iniFile.IniWriteValue(section, "LabelPath", LabelPath);
            iniFile.IniWriteValue(section, "LicensingServerName", LicensingServerName);
            iniFile.IniWriteValue(section, "LicensingServerPort", LicensingServerPort);
            iniFile.IniWriteValue(section, "LicensingServerSpnIdentity", LicensingServerSpnIdentity);
            iniFile.IniWriteValue(section, "LoggingEnabled", LoggingEnabled.ToString());
            iniFile.IniWriteValue(section, "ServerName", ServerName);
            iniFile.IniWriteValue(section, "ServicePort", ServicePort);
            iniFile.IniWriteValue(section, "UploadEnabled", UploadEnabled.ToString());
            iniFile.IniWriteValue(section, "AuthenticationRequired", AuthenticationRequired.ToString());
            iniFile.IniWriteValue(section, "SaveCache", SaveCache.ToString());
            iniFile.IniWriteValue(section, "SecurityMode", SecurityMode.ToString());
            iniFile.IniWriteValue(section, "CertificateSubjectName", CertificateSubjectName);
            iniFile.IniWriteValue(section, "SpnIdentity", SpnIdentity);
            // Connection limits are written only when they differ from their defaults, so a
            // section holds just the overrides. Example: if OpenTimeout equals DefaultOpenTimeout,
            // no OpenTimeout key is written, and IniRead later returns DefaultOpenTimeout for it.
            if (!ConnectionSettings.CloseTimeout.Equals(ConnectionSettings.DefaultCloseTimeout))
            {
                iniFile.IniWriteValue(section, "CloseTimeout", ConnectionSettings.CloseTimeout);
            }

            if (!ConnectionSettings.OpenTimeout.Equals(ConnectionSettings.DefaultOpenTimeout))
            {
                iniFile.IniWriteValue(section, "OpenTimeout", ConnectionSettings.OpenTimeout);
            }

            if (!ConnectionSettings.SendTimeout.Equals(ConnectionSettings.DefaultSendTimeout))
            {
                iniFile.IniWriteValue(section, "SendTimeout", ConnectionSettings.SendTimeout);
            }

            if (!ConnectionSettings.ReceiveTimeout.Equals(ConnectionSettings.DefaultReceiveTimeout))
            {
                iniFile.IniWriteValue(section, "ReceiveTimeout", ConnectionSettings.ReceiveTimeout);
            }

            if (!ConnectionSettings.UploadTimeout.Equals(ConnectionSettings.DefaultUploadTimeout))
            {
                iniFile.IniWriteValue(section, "UploadTimeout", ConnectionSettings.UploadTimeout);
            }

            if (!ConnectionSettings.MaxBufferPoolSize.Equals(ConnectionSettings.DefaultMaxBufferPoolSize))
            {
                iniFile.IniWriteValue(section, "MaxBufferPoolSize", ConnectionSettings.MaxBufferPoolSize);
            }

            if (!ConnectionSettings.MaxBufferSize.Equals(ConnectionSettings.DefaultMaxBufferSize))
            {
                iniFile.IniWriteValue(section, "MaxBufferSize", ConnectionSettings.MaxBufferSize);
            }

            if (!ConnectionSettings.MaxReceivedMessageSize.Equals(ConnectionSettings.DefaultMaxReceivedMessageSize))
            {
                iniFile.IniWriteValue(section, "MaxReceivedMessageSize", ConnectionSettings.MaxReceivedMessageSize);
            }

            if (!ConnectionSettings.ReaderQuotasMaxDepth.Equals(ConnectionSettings.DefaultReaderQuotasMaxDepth))
            {
                iniFile.IniWriteValue(section, "ReaderQuotasMaxDepth", ConnectionSettings.ReaderQuotasMaxDepth);
            }

            if (!ConnectionSettings.ReaderQuotasMaxStringContentLength.Equals(ConnectionSettings.DefaultReaderQuotasMaxStringContentLength))
            {
                iniFile.IniWriteValue(section, "ReaderQuotasMaxStringContentLength", ConnectionSettings.ReaderQuotasMaxStringContentLength);
            }

            if (!ConnectionSettings.ReaderQuotasMaxArrayLength.Equals(ConnectionSettings.DefaultReaderQuotasMaxArrayLength))
            {
                iniFile.IniWriteValue(section, "ReaderQuotasMaxArrayLength", ConnectionSettings.ReaderQuotasMaxArrayLength);
            }

            if (!ConnectionSettings.ReaderQuotasMaxBytesPerRead.Equals(ConnectionSettings.DefaultReaderQuotasMaxBytesPerRead))
            {
                iniFile.IniWriteValue(section, "ReaderQuotasMaxBytesPerRead", ConnectionSettings.ReaderQuotasMaxBytesPerRead);
            }

            if (!ConnectionSettings.ReaderQuotasMaxNameTableCharCount.Equals(ConnectionSettings.DefaultReaderQuotasMaxNameTableCharCount))
            {
                iniFile.IniWriteValue(section, "ReaderQuotasMaxNameTableCharCount", ConnectionSettings.ReaderQuotasMaxNameTableCharCount);
            }
        }

        /// <summary>
        /// Copies the fields that every Service type shares; licensing values and
        /// ConnectionSettings stay as they were. ServicePath is derived rather than copied: with a
        /// current path of C:\Atlas and instance Main it becomes C:\Atlas\Server\Main.
        /// </summary>
        protected Service ServiceBase
        {
            set
            {
                AuthenticationRequired = value.AuthenticationRequired;
                DataPlatform = value.DataPlatform.ToString();
                Id = value.Id;
                InstanceName = value.InstanceName;
                LoggingEnabled = value.EnableLogging;
                ServerName = value.Server.ServerName;
                ServerPath = value.Server.AtlasPath;
                ServicePath = Path.Combine(AtlasCommon.CurrentPath(), "Server", value.InstanceName);
                ServicePort = value.Port.ToString();
                UploadEnabled = value.EnableUpload;
                SaveCache = value.SaveCache;
                SecurityMode = value.SecurityMode;
                CertificateSubjectName = value.CertSubjectName;
                SpnIdentity = value.SpnIdentity;
            }
        }

        /// <summary>
        /// Each overload yields name="value" followed by a space, or an empty string when the value
        /// is null, empty or false, so results can be joined into an attribute list that leaves
        /// unset values out. Example: AppendProperty("Port", 6306) gives Port="6306" with a
        /// trailing space.
        /// </summary>
        protected static string AppendProperty(string propertyName, string propertyValue)
        {
            return string.IsNullOrEmpty(propertyValue) ? string.Empty : $"{propertyName}=\"{propertyValue}\" ";
        }

        protected static string AppendProperty(string propertyName, bool propertyValue)
        {
            return propertyValue.Equals(false) ? string.Empty : $"{propertyName}=\"{propertyValue}\" ";
        }

        /// <summary>
        /// The date is formatted with the current culture, so the text depends on the machine's
        /// regional settings.
        /// </summary>
        protected static string AppendProperty(string propertyName, DateTime? propertyValue)
        {
            return propertyValue == null ? string.Empty : $"{propertyName}=\"{propertyValue.Value}\" ";
        }

        protected static string AppendProperty(string propertyName, int? propertyValue)
        {
            return propertyValue == null ? string.Empty : $"{propertyName}=\"{propertyValue.Value}\" ";
        }

        /// <summary>
        /// Created empty on first use, so the helpers below also work on instances built by the
        /// parameterless constructor and just return their fallbacks.
        /// </summary>
        private IDictionary<string, string> Properties => _properties ?? (_properties = new Dictionary<string, string>());

        /// <summary>
        /// Returns defaultValue only when the key is absent; a key that is present with an empty
        /// value returns that empty string.
        /// </summary>
        protected string PropertyStringGet(string propertyName, string defaultValue = null)
        {
            return !Properties.ContainsKey(propertyName) ? defaultValue : Properties[propertyName];
        }

        /// <summary>
        /// Null when the key is missing or its text does not parse as a date.
        /// </summary>
        protected DateTime? PropertyDateTimeNullableGet(string propertyName)
        {
            DateTime? result = null;
            if (Properties.ContainsKey(propertyName) && DateTime.TryParse(Properties[propertyName], out DateTime dt))
            {
                result = dt;
            }

            return result;
        }

        /// <summary>
        /// Null when the key is missing or its text is not an integer, which lets callers supply a
        /// default with ??.
        /// </summary>
        protected int? PropertyIntNullableGet(string propertyName)
        {
            int? result = null;
            if (Properties.ContainsKey(propertyName) && int.TryParse(Properties[propertyName], out int intValue))
            {
                result = intValue;
            }

            return result;
        }

        /// <summary>
        /// True only when the key exists and parses as true. bool.TryParse ignores case, so "TRUE"
        /// counts, while "1" or "yes" give false.
        /// </summary>
        protected bool PropertyBoolGet(string propertyName) => Properties.ContainsKey(propertyName) && bool.TryParse(Properties[propertyName], out bool boolValue) && boolValue;

        /// <summary>
        /// Guid.Empty for a missing or malformed value; the Id property then turns that empty value
        /// into a new GUID on first read.
        /// </summary>
        protected Guid PropertyGuidGet(string propertyName) => !Properties.ContainsKey(propertyName) || !Guid.TryParse(Properties[propertyName], out Guid guidVal) ? Guid.Empty : guidVal;
    }
}
