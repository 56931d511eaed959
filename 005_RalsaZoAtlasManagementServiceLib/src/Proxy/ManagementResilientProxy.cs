/*
 * Wraps the generated ManagementClient in a ResilientProxy, so callers get an IManagementService
 * whose channel can be rebuilt after a fault; the same object also serves as the duplex callback
 * target. The constructor stores the server name, port, SPN, Windows credentials and security
 * mode, and InitializeManagementClient then builds a binding, endpoint address and client from
 * them. HandleFaultedInstance reruns that build from the stored values. Every service method
 * forwards to Proxy unchanged, and every IManagementEvents callback from the server is passed on
 * to the ProxyReference given by the caller, or dropped when that reference is null.
 */
using System;
using System.Globalization;
using System.Net;
using System.ServiceModel;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.CustomWCFAttributes;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Client;
using RalsaZo.Atlas.Common.PCL.ServiceType;
using RalsaZo.Atlas.Contracts.Proxy;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared.Contract;
using LicensingUtilities = RalsaZo.Atlas.Common.LicensingUtilities;

namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared.Proxy
{
    /// <summary>
    /// Implements IManagementEvents itself because the client is created with
    /// InstanceContext(this), so server callbacks land on this object before being relayed.
    /// </summary>
    public class ManagementResilientProxy : ResilientProxy<ManagementClient, IManagementService>, IManagementService, IManagementEvents
    {
        #region Private Properties

        /// <summary>
        /// Receives the relayed server callbacks; it may be null, in which case every On method
        /// below does nothing.
        /// </summary>
        private IManagementEvents ProxyReference { get; }

        /// <summary>
        /// Server host name, used in the net.tcp address and, in Certificate mode, as the expected
        /// DNS identity.
        /// </summary>
        private string LicensingServerName { get; }

        /// <summary>
        /// Kept as a string and inserted into the URI text, so a malformed value makes the Uri
        /// constructor throw UriFormatException when the client is built.
        /// </summary>
        private string LicensingServerPort { get; }

        /// <summary>
        /// Expected service principal name, used as the endpoint identity in every mode except
        /// Certificate.
        /// </summary>
        private string LicensingServerSpnIdentity { get; }

        /// <summary>
        /// Domain, UserName and Password form the Windows credential, which is applied only in
        /// ActiveDirectory mode with a non-empty UserName.
        /// </summary>
        private string Domain { get; }

        private string UserName { get; }

        private string Password { get; }

        /// <summary>
        /// Selects the endpoint identity kind and which client credential is set; it is read again
        /// on every rebuild.
        /// </summary>
        private ChannelSecurityMode SecurityMode { get; }

        /// <summary>
        /// Subject name searched for in the LocalMachine My store to find the client certificate in
        /// Certificate mode.
        /// </summary>
        private string CertSubjectName { get; }

        #endregion

        /// <summary>
        /// Builds no client and leaves every property at its default, so ProxyReference is null and
        /// callbacks are ignored; a derived type using this constructor must not rely on Proxy
        /// being created here.
        /// </summary>
        protected ManagementResilientProxy()
        {
        }

        #region Constructor
        /// <summary>
        /// Settings are get-only and fixed here for the object's lifetime, so a rebuild after a
        /// fault reconnects to the same server with the same credentials.
        /// </summary>
        public ManagementResilientProxy(IManagementEvents proxyReference, string licensingServerName, 
                                        string licensingServerPort, string licensingServerSpnIdentity, string domain, string userName, string password, ChannelSecurityMode securityMode, string certSubjectName)
        {
            ProxyReference = proxyReference;
            LicensingServerName = licensingServerName;
            LicensingServerPort = licensingServerPort;
            LicensingServerSpnIdentity = licensingServerSpnIdentity;
            Domain = domain;
            UserName = userName;
            Password = password;
            SecurityMode = securityMode;
            CertSubjectName = certSubjectName;
            // Runs last because it reads every property assigned above.
            InitializeManagementClient();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// CloseProxy is called while Proxy still holds the faulted client;
        /// InitializeManagementClient then assigns a new client built from the stored settings.
        /// </summary>
        protected override void HandleFaultedInstance()
        {
            CloseProxy();
            InitializeManagementClient();
            ShieldInstance();
        }

        #endregion Protected Methods

        #region Private methods
        
        /// <summary>
        /// Builds the binding, the endpoint address with the identity that fits the mode, and the
        /// client, then sets credentials and serializer behavior on the new client before handing
        /// it to ShieldInstance.
        /// </summary>
        private void InitializeManagementClient()
        {
            // The binding kind and its security settings come from InitializeServerBinding for the
            // given mode; only its timeouts are adjusted here.
            var server = InitializeServerBinding(SecurityMode);

            EndpointAddress serverAddr = null;

            if (SecurityMode == ChannelSecurityMode.Certificate)
            {
                serverAddr = new EndpointAddress(
                    new Uri(string.Format(CultureInfo.CurrentCulture, "net.tcp://{0}:{1}/ManagementService", LicensingServerName, LicensingServerPort)),
                    EndpointIdentity.CreateDnsIdentity(LicensingServerName));
            }
            else
            {
                // Every other mode identifies the server by LicensingServerSpnIdentity, so it must
                // match the SPN the server presents or the identity check fails.
                serverAddr = new EndpointAddress(
                    new Uri(string.Format(CultureInfo.CurrentCulture, "net.tcp://{0}:{1}/ManagementService", LicensingServerName, LicensingServerPort)),
                    EndpointIdentity.CreateSpnIdentity(LicensingServerSpnIdentity));
            }

            // All four timeouts come from ConnectionSettings defaults and cannot be configured
            // through this class.
            server.CloseTimeout = ConnectionSettings.DefaultCloseTimeout;
            server.OpenTimeout = ConnectionSettings.DefaultOpenTimeout;
            server.SendTimeout = ConnectionSettings.DefaultSendTimeout;
            /* receive timeout is same as session timeout  */
            server.ReceiveTimeout = ConnectionSettings.DefaultReceiveTimeout;

            // Passing InstanceContext(this) makes this object the callback endpoint, so server
            // notifications arrive at the On methods below and are relayed to ProxyReference.
            Proxy = new ManagementClient(new InstanceContext(this), server, serverAddr);

            // FindBySubjectName matches on the subject text, and if no certificate is found,
            // SetCertificate throws instead of continuing without a client certificate.
            if (SecurityMode == ChannelSecurityMode.Certificate)
            {
                Proxy.ClientCredentials.ClientCertificate.SetCertificate(
                    System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine, 
                    System.Security.Cryptography.X509Certificates.StoreName.My,
                    System.Security.Cryptography.X509Certificates.X509FindType.FindBySubjectName, 
                    CertSubjectName);
            }

            // Explicit Windows credentials are set only in ActiveDirectory mode with a non-empty
            // UserName; otherwise the channel keeps its default credential, the current Windows
            // identity.
            if (SecurityMode == ChannelSecurityMode.ActiveDirectory && !string.IsNullOrEmpty(UserName))
            {
                Proxy.ClientCredentials.Windows.ClientCredential = new NetworkCredential(UserName, Password, Domain);
            }

            // Configures the channel factory's DataContractSerializer behavior before
            // ShieldInstance and before the first call opens the channel.
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(Proxy.ChannelFactory);
            ShieldInstance();
        }

        #endregion

        #region IManagementService Members

        /// <summary>
        /// Each service member from here on forwards its arguments unchanged to Proxy and returns
        /// its result; nothing is caught, so communication and fault exceptions reach the caller.
        /// </summary>
        public virtual bool ConnectToMgtService(string clientSessionId, string userName, bool forceTakeover, out string currentUserName)
        {
            return Proxy.ConnectToMgtService(clientSessionId, userName, forceTakeover, out currentUserName);
        }

        /// <summary>
        /// Takes the string session id used by ConnectToMgtService, not the Guid form used by the
        /// licensing calls.
        /// </summary>
        public virtual bool IsCurrentClientSession(string clientSessionId)
        {
            return Proxy.IsCurrentClientSession(clientSessionId);
        }

        public virtual void DisconnectFromMgtService(string clientSessionId)
        {
            Proxy.DisconnectFromMgtService(clientSessionId);
        }

        /// <summary>
        /// Not declared on IManagementService itself; it is forwarded to Proxy like the rest.
        /// </summary>
        public virtual void ConnectToAtlasServerServices()
        {
            Proxy.ConnectToAtlasServerServices();
        }

        public virtual Service ConnectToAtlasServerService(Guid serviceId)
        {
            return Proxy.ConnectToAtlasServerService(serviceId);
        }

        /// <summary>
        /// Proxy credentials are passed through as given, and the session is identified here by a
        /// Guid rather than the string used when connecting.
        /// </summary>
        public virtual LicensingUtilities.License ActivateLicense(LicensingUtilities.License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId)
        {
            return Proxy.ActivateLicense(licenseDetails, userName, userDomainName, proxyUserName, proxyDomain, proxyPassword, clientSessionId);
        }

        public virtual LicensingUtilities.License ActivateManagementService(LicensingUtilities.License licenseDetails, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return Proxy.ActivateManagementService(licenseDetails, proxyUserName, proxyDomain, proxyPassword);
        }

        public virtual LicensingUtilities.License ActivateServerService(Guid serviceId, string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return Proxy.ActivateServerService(serviceId, proxyUserName, proxyDomain, proxyPassword);
        }

        public virtual void ValidateSession(string userName, string userDomainName, string serverName, string portNumber, Guid clientSessionId, Guid serviceId)
        {
            Proxy.ValidateSession(userName, userDomainName, serverName, portNumber, clientSessionId, serviceId);
        }

        public virtual bool LicenseExist(string userName, string userDomainName)
        {
            return Proxy.LicenseExist(userName, userDomainName);
        }

        public virtual LicensingUtilities.License GetLicense(string userName, string userDomainName)
        {
            return Proxy.GetLicense(userName, userDomainName);
        }

        public virtual LicensingUtilities.License ValidateLicense(LicensingUtilities.License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId)
        {
            return Proxy.ValidateLicense(licenseDetails, userName, userDomainName, proxyUserName, proxyDomain, proxyPassword, clientSessionId);
        }

        public virtual LicensingUtilities.License ValidateManagementServiceLicense(string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return Proxy.ValidateManagementServiceLicense(proxyUserName, proxyDomain, proxyPassword);
        }

        /// <summary>
        /// Takes a list of client session Guids; an empty list is still sent as one call.
        /// </summary>
        public virtual void RemoveUsers(System.Collections.Generic.List<Guid> clientSessionIdList)
        {
            Proxy.RemoveUsers(clientSessionIdList);
        }

        public virtual void RemoveUsersAndMarkInvalid(System.Collections.Generic.List<Guid> clientSessionIdList)
        {
            Proxy.RemoveUsersAndMarkInvalid(clientSessionIdList);
        }

        /// <summary>
        /// Not virtual, unlike most members here, so derived classes cannot override it; the same
        /// holds for GetUserGroupsForUser, SetServiceName and SetSpnIdentity.
        /// </summary>
        public void RemoveUsersServiceSession(Guid clientSessionIdList, Guid ServiceId)
        {
            Proxy.RemoveUsersServiceSession(clientSessionIdList, ServiceId);
        }

        /// <summary>
        /// The mask is sent as is; combine flags such as EventType.Error | EventType.Info to
        /// receive several kinds of notification through the relay methods below.
        /// </summary>
        public virtual void Subscribe(EventType eventType)
        {
            Proxy.Subscribe(eventType);
        }

        public virtual void Unsubscribe()
        {
            Proxy.Unsubscribe();
        }

        /// <summary>
        /// Arguments travel as a List of object, so each element must be a type the serializer
        /// knows, or the call fails when the message is built.
        /// </summary>
        public virtual void RaiseEvent(EventType eventToRaise, System.Collections.Generic.List<object> arguments)
        {
            Proxy.RaiseEvent(eventToRaise, arguments);
        }

        public virtual void KeepConnection()
        {
            Proxy.KeepConnection();
        }

        public virtual void AddServices(System.Collections.Generic.List<Server> servers)
        {
            Proxy.AddServices(servers);
        }

        public virtual void UpdateService(Service service)
        {
            Proxy.UpdateService(service);
        }

        public virtual void RemoveService(Service service)
        {
            Proxy.RemoveService(service);
        }

        public virtual System.Collections.Generic.List<Server> GetServices()
        {
            return Proxy.GetServices();
        }

        public virtual System.Collections.Generic.List<Service> GetAllowedServices(string userName)
        {
            return Proxy.GetAllowedServices(userName);
        }

        public virtual bool IsAllowedAccess(string userName, Guid serviceId)
        {
            return Proxy.IsAllowedAccess(userName, serviceId);
        }

        public virtual void AddUserGroupsToService(Service service, System.Collections.Generic.List<Guid> userGroupList)
        {
            Proxy.AddUserGroupsToService(service, userGroupList);
        }

        public virtual void AddUpdateUserGroup(System.Collections.Generic.List<UserGroup> userGroupsList)
        {
            Proxy.AddUpdateUserGroup(userGroupsList);
        }

        public virtual void RemoveUserGroup(UserGroup userGroup)
        {
            Proxy.RemoveUserGroup(userGroup);
        }

        public virtual System.Collections.Generic.List<UserGroup> GetUserGroups()
        {
            return Proxy.GetUserGroups();
        }

        public System.Collections.Generic.List<UserGroup> GetUserGroupsForUser(string userName, string serviceId)
        {
            return Proxy.GetUserGroupsForUser(userName, serviceId);
        }

        public virtual void RemoveUserGroupsFromService(Service service, System.Collections.Generic.List<Guid> userGroupList)
        {
            Proxy.RemoveUserGroupsFromService(service, userGroupList);
        }

        public virtual void RemoveServer(Server server)
        {
            Proxy.RemoveServer(server);
        }

        public virtual System.Collections.Generic.List<LicensingUtilities.User> GetOnlineUsers()
        {
            return Proxy.GetOnlineUsers();
        }

        public virtual System.Collections.Generic.List<LicensingUtilities.User> GetAllUsers()
        {
            return Proxy.GetAllUsers();
        }

        public virtual void DeleteLicenses(System.Collections.Generic.List<LicensingUtilities.User> users)
        {
            Proxy.DeleteLicenses(users);
        }

        public virtual System.Collections.Generic.List<LicensePoolLicense> GetLicenseKeysFromPool()
        {
            return Proxy.GetLicenseKeysFromPool();
        }

        public virtual void GetRelatedLicenses(string proxyDomain, string proxyUserName, string proxyPassword)
        {
            Proxy.GetRelatedLicenses(proxyDomain, proxyUserName, proxyPassword);
        }

        public virtual void RefreshLicensePool()
        {
            Proxy.RefreshLicensePool();
        }

        public virtual void AllocateLicenseKeys(System.Collections.Generic.Dictionary<string, string> licenseKeys)
        {
            Proxy.AllocateLicenseKeys(licenseKeys);
        }

        public virtual System.Collections.Generic.Dictionary<string, string> GetAllocatedLicenseKeys()
        {
            return Proxy.GetAllocatedLicenseKeys();
        }

        public virtual string AllocateLicenseKeyFromPool(string userName, bool designer)
        {
            return Proxy.AllocateLicenseKeyFromPool(userName, designer);
        }

        /// <summary>
        /// Sends a list of service Guids and returns the list of Server objects from the reply; the
        /// result is not filtered here.
        /// </summary>
        public virtual System.Collections.Generic.List<Server> AllocateServiceLicenseKeyFromPool(System.Collections.Generic.List<Guid> serviceId)
        {
            return Proxy.AllocateServiceLicenseKeyFromPool(serviceId);
        }

        public virtual bool AllocateServiceLicenseKey(Guid serviceId, string licenseKey)
        {
            return Proxy.AllocateServiceLicenseKey(serviceId, licenseKey);
        }

        public virtual System.Collections.Generic.List<LicensePoolLicense> UnAllocatedProductionServerLicenseKey()
        {
            return Proxy.UnAllocatedProductionServerLicenseKey();
        }

        public virtual void UnassignServiceLicenseKeyFromPool(System.Collections.Generic.List<Service> services)
        {
            Proxy.UnassignServiceLicenseKeyFromPool(services);
        }

        public virtual System.Collections.Generic.List<Server> ClearServiceLicenseKey(System.Collections.Generic.List<Guid> serviceIdList)
        {
            return Proxy.ClearServiceLicenseKey(serviceIdList);
        }

        public virtual string GetDesignerConcurrentKey()
        {
            return Proxy.GetDesignerConcurrentKey();
        }

        public virtual string GetRuntimeConcurrentKey()
        {
            return Proxy.GetRuntimeConcurrentKey();
        }

        public virtual int GetDesignerConcurrentUserCount()
        {
            return Proxy.GetDesignerConcurrentUserCount();
        }

        public virtual int GetDesignerMaxConcurrentUserLimit()
        {
            return Proxy.GetDesignerMaxConcurrentUserLimit();
        }

        public virtual int GetRuntimeConcurrentUserCount()
        {
            return Proxy.GetRuntimeConcurrentUserCount();
        }

        public virtual int GetRuntimeMaxConcurrentUserLimit()
        {
            return Proxy.GetRuntimeMaxConcurrentUserLimit();
        }

        /// <summary>
        /// GetConfig returns a ManagementServiceConfig that can be edited and passed back to
        /// UpdateConfig.
        /// </summary>
        public virtual ManagementServiceConfig GetConfig()
        {
            return Proxy.GetConfig();
        }

        public virtual void UpdateConfig(ManagementServiceConfig config)
        {
            Proxy.UpdateConfig(config);
        }

        public virtual string GetServiceName()
        {
            return Proxy.GetServiceName();
        }

        public virtual void ResetInactivityTimeout(Guid sessionId)
        {
            Proxy.ResetInactivityTimeout(sessionId);
        }

        #region - Events -

        /// <summary>
        /// Relays a server callback: it forwards to ProxyReference when one is set and otherwise
        /// drops the notification, so a proxy built without a receiver never throws here.
        /// </summary>
        public virtual void OnOnlineUserListChanged(System.Collections.Generic.List<LicensingUtilities.User> onlineUsers)
        {
            if (ProxyReference != null)
            {
                ProxyReference.OnOnlineUserListChanged(onlineUsers);
            }
        }

        public virtual void OnErrorMsg(string errorMsg)
        {
            if (ProxyReference != null)
            {
                ProxyReference.OnErrorMsg(errorMsg);
            }
        }

        public virtual void OnInfoMsg(string infoMsg)
        {
            if (ProxyReference != null)
            {
                ProxyReference.OnInfoMsg(infoMsg);
            }
        }

        public virtual void OnLicensePoolChange(System.Collections.Generic.List<LicensePoolLicense> licensePool)
        {
            if (ProxyReference != null)
            {
                ProxyReference.OnLicensePoolChange(licensePool);
            }
        }

        /// <summary>
        /// Count and limit callbacks relay a plain int, with no change or range check in this
        /// class.
        /// </summary>
        public virtual void OnDesignerConcurrentUserCountChange(int count)
        {
            if (ProxyReference != null)
            {
                ProxyReference.OnDesignerConcurrentUserCountChange(count);
            }
        }

        public virtual void OnDesignerMaxConcurrentUserLimitChange(int max)
        {
            if (ProxyReference != null)
            {
                ProxyReference.OnDesignerMaxConcurrentUserLimitChange(max);
            }
        }

        public virtual void OnRuntimeConcurrentUserCountChange(int count)
        {
            if (ProxyReference != null)
            {
                ProxyReference.OnRuntimeConcurrentUserCountChange(count);
            }
        }

        public virtual void OnRuntimeMaxConcurrentUserLimitChange(int max)
        {
            if (ProxyReference != null)
            {
                ProxyReference.OnRuntimeMaxConcurrentUserLimitChange(max);
            }
        }

        public virtual void OnServicesLicenseUpdated(System.Collections.Generic.List<Server> services)
        {
            if (ProxyReference != null)
            {
                ProxyReference.OnServicesLicenseUpdated(services);
            }
        }

        /// <summary>
        /// Relays both strings exactly as received; this class does no session matching.
        /// </summary>
        public virtual void OnForceDisconnectByOtherUser(string clientSessionId, string userName)
        {
            if (ProxyReference != null)
            {
                ProxyReference.OnForceDisconnectByOtherUser(clientSessionId, userName);
            }
        }

        public virtual void OnSetServiceName(Guid serviceId, string serviceName)
        {
            if (ProxyReference != null)
            {
                ProxyReference.OnSetServiceName(serviceId, serviceName);
            }
        }

        #endregion

        #region Backup and Restore

        /// <summary>
        /// Backup and restore members forward ArchiveFileSet values to the service unchanged.
        /// </summary>
        public virtual ArchiveFileSet[] GetArchiveFiles()
        {
            return Proxy.GetArchiveFiles();
        }

        public virtual void BackupFileSet(ArchiveFileSet fileset)
        {
            Proxy.BackupFileSet(fileset);
        }

        public virtual void RestoreFileSet(ArchiveFileSet fileset)
        {
            Proxy.RestoreFileSet(fileset);
        }

        #endregion

        /// <summary>
        /// Forwards a rename keyed by service Guid; the OnSetServiceName relay above takes the same
        /// parameter types.
        /// </summary>
        public void SetServiceName(Guid serviceId, string serviceName)
        {
            Proxy.SetServiceName(serviceId, serviceName);
        }

        public void SetSpnIdentity(Guid serviceId, string spnIdentity)
        {
            Proxy.SetSpnIdentity(serviceId, spnIdentity);
        }

        #endregion
    }
}
