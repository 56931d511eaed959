/*
 * Gives derived services a shared foundation for reaching the licensing/management service and for
 * reading and writing their configuration. The three-argument constructor loads the service
 * configuration from the service directory once, copies its licensing server name, port, SPN
 * identity and flags into properties, and maps IManagementService to ManagementResilientProxy in a
 * per-instance Unity container. GetManagementServiceProxy resolves a new proxy from that container
 * on each call, and CloseMangementServiceProxy closes it afterwards. SetManagementService and
 * SetChannelSecurity persist changed connection settings, and later proxies pick them up. A
 * derived class built with the parameterless constructor gets no container, so only the
 * three-argument constructor supports proxy calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using RalsaZo.Atlas.Common.ConfigXml;
using RalsaZo.Atlas.Common.LicensingUtilities;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.ServiceConfig;
using RalsaZo.Atlas.Contracts.Contract;
using RalsaZo.Atlas.Contracts.Proxy;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared.Contract;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared.Proxy;
using RalsaZo.Atlas.ServerServiceLibrary.Resources;
using Microsoft.Practices.Unity;

namespace RalsaZo.Atlas.CommonServer
{
    public abstract class ServiceBase:
        IAdministrativeService,
        ICommonServerService,
        IManagementEvents
    {
        #region Member Declaration

        protected const string ATLAS_CONFIGURATION_NODE = "AtlasConfiguration";
        protected const string LICENSE_SERVER_NODE = "LicensingServer";
        protected const string LICENSE_SERVER_NAME_ATTRIBUTE = "name";
        protected const string LICENSE_SERVER_PORT_ATTRIBUTE = "port";

        /// <summary>
        /// Set only by the three-argument constructor. _serviceDir is the folder that
        /// GetServerConfig passes to Config.Load.
        /// </summary>
        private readonly string _serviceName;
        private readonly string _portNumber;
        private readonly string _serviceDir;

        #endregion

        protected ServiceBase()
        {
        }

        /// <summary>
        /// The fields must be assigned before GetServerConfig runs, because it reads _serviceDir.
        /// </summary>
        protected ServiceBase(string serviceName, string portNumber, string serviceDir)
        {
            _serviceName = serviceName;
            _portNumber = portNumber;
            _serviceDir = serviceDir;

            // Configuration is read from disk once here. The properties below keep these values
            // until something sets them again, such as SetManagementService or the public setters.
            var serviceConfig = GetServerConfig();

            ServiceId = serviceConfig.Id;

            UploadEnable = serviceConfig.UploadEnabled;

            LicensingServerName = serviceConfig.LicensingServerName;
            LicensingServerPort = serviceConfig.LicensingServerPort;
            LicensingServerSpnIdentity = serviceConfig.LicensingServerSpnIdentity;

            SaveCache = serviceConfig.SaveCache;

            // Each instance owns its container. Unity's default lifetime for RegisterType is
            // transient, so each Resolve builds a new ManagementResilientProxy.
            Container = new UnityContainer();

            Container.RegisterType<IManagementService, ManagementResilientProxy>();
        }

        public IUnityContainer Container { get; private set; }

        #region Life Time Contexts

        /// <summary>
        /// A cached version of the license server name. Since the license server's name
        /// is fixed, it will be cached here and passed to its proxy factory clients.
        /// </summary>
        public string LicensingServerName { get; protected set; }

        /// <summary>
        /// A cached version of the license server's port number. Since the license server's port
        /// number is fixed, its value will be cached here and passed to its proxy factory clients.
        /// </summary>
        public string LicensingServerPort { get; protected set; }

        /// <summary>
        /// A cached version of the license server's SPN identity. This identity
        /// is needed when creating a new proxy client connection to the service.
        /// </summary>
        public string LicensingServerSpnIdentity { get; protected set; }

        /// <summary>
        /// Unique ID.
        /// </summary>
        public Guid ServiceId { get; set; }

        /// <summary>
        /// Port number used to connect to the common service host.
        /// </summary>
        protected string PortNumber { get { return _portNumber; } }

        /// <summary>
        /// Service name used to connect to the common service host.
        /// </summary>
        protected string ServiceName { get{ return _serviceName; } }
        #endregion

        #region IAdministrativeService

        /// <summary>
        /// This is the management service for signing in and updating session management.
        /// 
        /// This proxy return a "Closeable" proxy instance so that the proxy can be closed normally
        /// without aborting.
        /// </summary>
        public IManagementService GetManagementServiceProxy(string proxyUserName = null, string proxyDomain = null, string proxyPassword = null)
        {
            // Configuration is reloaded on every call, so a security mode or certificate saved
            // through SetChannelSecurity applies to the next proxy without a restart.
            var serviceConfig = GetServerConfig();

            // Each override name must match a constructor parameter name of the resolved proxy
            // type. The credentials are wrapped in InjectionParameter<string> so that their null
            // defaults are supplied with an explicit string type. A null certificate subject is
            // passed as an empty string.
            return Container.Resolve<IManagementService>(
                           new ParameterOverride("proxyReference", this),
                           new ParameterOverride("licensingServerName", LicensingServerName),
                           new ParameterOverride("licensingServerPort", LicensingServerPort),
                           new ParameterOverride("licensingServerSpnIdentity", LicensingServerSpnIdentity),
                           new ParameterOverride("domain", new InjectionParameter<string>(proxyDomain)),
                           new ParameterOverride("userName", new InjectionParameter<string>(proxyUserName)),
                           new ParameterOverride("password", new InjectionParameter<string>(proxyPassword)),
                           new ParameterOverride("securityMode", serviceConfig.SecurityMode),
                           new ParameterOverride("certSubjectName", serviceConfig.CertificateSubjectName ?? string.Empty));
        }

        /// <summary>
        /// Close management service proxy.
        /// </summary>
        public void CloseMangementServiceProxy(IManagementService proxy)
        {
            // A null proxy is ignored. Otherwise the cast expects the
            // ResilientProxy<ManagementClient, IManagementService> produced through the container
            // registration, and a proxy of any other type throws InvalidCastException.
            if (proxy != null)
            {
                ((ResilientProxy<ManagementClient, IManagementService>) proxy).CloseProxy();
            }
        }

        public virtual DataPlatform GetDataPlatform()
        {
            throw new NotImplementedException();
        }

        public virtual void MarkUserAsInvalid(Guid clientSessionId)
        {
            throw new NotImplementedException();
        }

        public virtual List<LicenseSession> GetValidUsers()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Updates default management service connection properties.
        /// </summary>
        /// <param name="serverName">management service server name</param>
        /// <param name="port">management service port number</param>
        /// <param name="spnIdentity">management service SPN identity</param>
        public void SetManagementService(string serverName, int port, string spnIdentity)
        {
            // The settings are rewritten only when no server is cached, or when the name differs
            // ignoring case, or when the port text differs. For example, with "HOST" and "8080"
            // cached, calling with ("host", 8080, "spn2") changes nothing, so a new SPN identity
            // alone is never stored.
            if (String.IsNullOrEmpty(LicensingServerName) ||
                String.IsNullOrEmpty(LicensingServerPort) ||
                !LicensingServerName.Equals(serverName, StringComparison.InvariantCultureIgnoreCase) ||
                !LicensingServerPort.Equals(port.ToString(CultureInfo.InvariantCulture)))
            {
                LicensingServerName = serverName;
                // The port is formatted with the invariant culture so that the stored text matches
                // the form used in the comparison above.
                LicensingServerPort = port.ToString(CultureInfo.InvariantCulture);
                LicensingServerSpnIdentity = spnIdentity;

                // Config.xml is located beside the entry assembly, not in _serviceDir.
                var exeDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                var configPath = Path.Combine(exeDir, "Config.xml");
                var configXml = new ConfigXml(configPath);
                configXml.LicensingServerName = LicensingServerName;
                configXml.LicensingServerPort = LicensingServerPort;
                configXml.LicensingServerSpnIdentity = LicensingServerSpnIdentity;
                // The cached properties are updated before saving, so if Save throws, the
                // in-memory values have already changed.
                configXml.Save();
            }
        }

        public void SetChannelSecurity(ChannelSecurityMode securityMode, string certSubjectName)
        {
            // This is a load-modify-save on the service configuration. The cached licensing
            // properties are left alone, and the next GetManagementServiceProxy call reads the new
            // values.
            var serverConfig = GetServerConfig();

            serverConfig.SecurityMode = securityMode;
            serverConfig.CertificateSubjectName = certSubjectName;

            Config.Save(serverConfig);
        }

        public virtual void ClearCache()
        {
            throw new NotImplementedException();
        }

        public string GetServiceName()
        {
            return ServiceName;
        }

        public void UpdateConfig(IServiceConfig config)
        {
            // The given configuration is saved as-is. The properties copied in the constructor are
            // not refreshed.
            Config.Save(config);
        }

        public IServiceConfig GetServerConfig()
        {
            // Nothing is cached here, so each call reads the configuration again from _serviceDir.
            return Config.Load(_serviceDir);
        }
        #endregion

        /// <summary>
        /// Initialised from the configuration in the constructor. It is publicly settable
        /// afterwards without being saved.
        /// </summary>
        public bool UploadEnable { get; set; }

        /// <summary>
        /// Initialised from the configuration in the constructor. Changing it does not write the
        /// configuration back.
        /// </summary>
        public bool SaveCache { get; set; }

        public virtual void OnOnlineUserListChanged(List<RalsaZo.Atlas.Common.LicensingUtilities.User> onlineUsers)
        {
            throw new NotImplementedException();
        }

        public virtual void OnErrorMsg(string errorMsg)
        {
            throw new NotImplementedException();
        }

        public virtual void OnInfoMsg(string infoMsg)
        {
            throw new NotImplementedException();
        }

        public virtual void OnLicensePoolChange(List<LicensePoolLicense> licensePool)
        {
            throw new NotImplementedException();
        }

        public virtual void OnDesignerConcurrentUserCountChange(int count)
        {
            throw new NotImplementedException();
        }

        public virtual void OnDesignerMaxConcurrentUserLimitChange(int max)
        {
            throw new NotImplementedException();
        }

        public virtual void OnRuntimeConcurrentUserCountChange(int count)
        {
            throw new NotImplementedException();
        }

        public virtual void OnRuntimeMaxConcurrentUserLimitChange(int max)
        {
            throw new NotImplementedException();
        }

        public void OnServicesLicenseUpdated(List<Server> services)
        {
            throw new NotImplementedException();
        }

        public virtual void OnForceDisconnectByOtherUser(string clientSessionId, string userName)
        {
            throw new NotImplementedException();
        }

        public void OnSetServiceName(Guid serviceId, string serviceName)
        {
            throw new NotImplementedException();
        }
    }
}
