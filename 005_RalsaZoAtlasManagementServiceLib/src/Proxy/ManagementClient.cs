/*
 * Client-side proxy for the management service over a duplex WCF channel. Every operation except
 * UnassignServiceLicenseKeyFromPool forwards its arguments unchanged to the matching operation on
 * Channel and returns the service's reply, so the logic itself runs on the service side. The
 * InstanceContext given to either constructor is where calls that the service makes back to this
 * client arrive. Members marked virtual can be overridden by a subclass to replace the remote
 * call, while the others always go over the channel. Faults and communication errors raised by the
 * channel reach the caller unchanged.
 */
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.ServiceType;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.LicensingUtilities;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared.Contract;
using LicensingUser = RalsaZo.Atlas.Common.LicensingUtilities.User;

namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared.Proxy
{
    public class ManagementClient : DuplexClientBase<IManagementService>, IManagementService, IServerLicensing, IManagementServiceCallbacks
    {
        /// <summary>
        /// Builds the channel from the default endpoint configuration in the application config
        /// file and routes callbacks to callbackContext.
        /// </summary>
        public ManagementClient(InstanceContext callbackContext) : base(callbackContext)
        {

        }

        /// <summary>
        /// Uses the given binding and address instead of configuration; callbacks still go to
        /// callbackContext.
        /// </summary>
        public ManagementClient(InstanceContext callbackContext, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : base(callbackContext, binding, remoteAddress)
        {
        }

        public virtual bool ConnectToMgtService(String clientSessionId, string userName, bool forceTakeover, out string currentUserName)
        {
            // Both the return value and currentUserName come from a single round trip to the
            // service.
            return Channel.ConnectToMgtService(clientSessionId, userName, forceTakeover, out currentUserName);
        }

        public virtual bool IsCurrentClientSession(string clientSessionId)
        {
            return Channel.IsCurrentClientSession(clientSessionId);
        }

        public virtual void DisconnectFromMgtService(String clientSessionId)
        {
            // Here the session id is a string, whereas ActivateLicense, ValidateLicense and
            // ResetInactivityTimeout take a Guid.
            Channel.DisconnectFromMgtService(clientSessionId);
        }

        public virtual void ConnectToAtlasServerServices()
        {
            Channel.ConnectToAtlasServerServices();
        }

        public Service ConnectToAtlasServerService(Guid serviceId)
        {
            // Returns a Service deserialized from the reply, which is a separate object from any
            // Service instance the caller already holds.
            return Channel.ConnectToAtlasServerService(serviceId);
        }

        public virtual License ActivateLicense(License licenseDetails, string userName, string userDomainName,
            string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId)
        {
            // licenseDetails is serialized into the request and is not updated in place; use the
            // returned License to see the result.
            return Channel.ActivateLicense(licenseDetails, userName, userDomainName, 
                proxyUserName, proxyDomain, proxyPassword, clientSessionId);
        }

        public License ActivateManagementService(License licenseDetails, string proxyUserName, 
            string proxyDomain, string proxyPassword)
        {
            return Channel.ActivateManagementService(licenseDetails, proxyUserName, proxyDomain, proxyPassword);
        }

        public virtual License ActivateServerService(Guid serviceId, string proxyUserName, 
            string proxyDomain, string proxyPassword)
        {
            return Channel.ActivateServerService(serviceId, proxyUserName, proxyDomain, proxyPassword);
        }

        public void ValidateSession(string userName, string userDomainName, string serverName, string portNumber, 
            Guid clientSessionId, Guid serviceId)
        {
            // Has no return value, so any failure the service reports surfaces as an exception
            // from this call.
            Channel.ValidateSession(userName, userDomainName, serverName, portNumber, clientSessionId, serviceId);
        }

        public virtual bool LicenseExist(string userName, string userDomainName)
        {
            return Channel.LicenseExist(userName, userDomainName);
        }

        public License GetLicense(string userName, string userDomainName)
        {
            return Channel.GetLicense(userName, userDomainName);
        }

        public virtual License ValidateLicense(License licenseDetails, string userName, string userDomainName,
            string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId)
        {
            return Channel.ValidateLicense(licenseDetails, userName, userDomainName,
                proxyUserName, proxyDomain, proxyPassword, clientSessionId);
        }

        public License ValidateManagementServiceLicense(string proxyUserName, string proxyDomain, string proxyPassword)
        {
            return Channel.ValidateManagementServiceLicense(proxyUserName, proxyDomain, proxyPassword);
        }

        public virtual void RemoveUsers(List<Guid> clientSessionIdList)
        {
            // The whole list goes in one message, so an empty list still makes a round trip.
            Channel.RemoveUsers(clientSessionIdList);
        }

        public virtual void RemoveUsersAndMarkInvalid(List<Guid> clientSessionIdList)
        {
            Channel.RemoveUsersAndMarkInvalid(clientSessionIdList);
        }

        public void RemoveUsersServiceSession(Guid clientSessionIdList, Guid ServiceId)
        {
            Channel.RemoveUsersServiceSession(clientSessionIdList, ServiceId);
        }

        public virtual void Subscribe(EventType eventType)
        {
            // In a duplex contract, events can reach this client only through the callback
            // InstanceContext, so that object has to stay alive while it is subscribed.
            Channel.Subscribe(eventType);   
        }

        public virtual void Unsubscribe()
        {
            // Takes no event type, so it cannot target a single subscription.
            Channel.Unsubscribe();
        }

        public void RaiseEvent(EventType eventToRaise, List<object> arguments)
        {
            // The arguments list is serialized with the message, so each element must be of a type
            // known to the channel's serializer.
            Channel.RaiseEvent(eventToRaise, arguments);
        }

        public virtual void KeepConnection()
        {
            // A round trip that carries no data; it throws if the channel has already faulted.
            Channel.KeepConnection();
        }

        public void AddServices(List<Server> servers)
        {
            // Sends the whole Server list in one message, including each server's nested services.
            Channel.AddServices(servers);
        }

        public void UpdateService(Service service)
        {
            Channel.UpdateService(service);
        }
        
        public void RemoveService(Service service)
        {
            Channel.RemoveService(service);
        }

        public List<Server> GetServices()
        {
            // Each call returns a freshly deserialized list, and changes made to it reach the
            // service only through AddServices, UpdateService or RemoveService.
            return Channel.GetServices();
        }

        public List<Service> GetAllowedServices(string userName)
        {
            return Channel.GetAllowedServices(userName);
        }

        public bool IsAllowedAccess(string userName, Guid serviceId)
        {
            // The answer is decided remotely on each call; nothing is cached in this proxy.
            return Channel.IsAllowedAccess(userName, serviceId);
        }

        public void AddUserGroupsToService(Service service, List<Guid> userGroupList)
        {
            Channel.AddUserGroupsToService(service, userGroupList);
        }

        public void AddUpdateUserGroup(List<UserGroup> userGroupsList)
        {
            Channel.AddUpdateUserGroup(userGroupsList);
        }

        public void RemoveUserGroup(UserGroup userGroup)
        {
            Channel.RemoveUserGroup(userGroup);
        }

        public List<UserGroup> GetUserGroups()
        {
            return Channel.GetUserGroups();
        }

        /// <summary>
        /// serviceId is a string here, while IsAllowedAccess and the Service-based methods identify
        /// services by Guid.
        /// </summary>
        public List<UserGroup> GetUserGroupsForUser(string userName, string serviceId)
        {
            return Channel.GetUserGroupsForUser(userName, serviceId);
        }

        public void RemoveUserGroupsFromService(Service service, List<Guid> userGroupList)
        {
            Channel.RemoveUserGroupsFromService(service, userGroupList);
        }

        public void RemoveServer(Server server)
        {
            Channel.RemoveServer(server);
        }

        public virtual List<LicensingUser> GetOnlineUsers()
        {
            return Channel.GetOnlineUsers();
        }

        public virtual List<LicensingUser> GetAllUsers()
        {
            return Channel.GetAllUsers();
        }

        public virtual void DeleteLicenses(List<LicensingUser> users)
        {
            Channel.DeleteLicenses(users);
        }

        public virtual List<LicensePoolLicense> GetLicenseKeysFromPool()
        {
	        // Allocated and AllocatedTo arrive as the service set them; the derived flags on each
	        // item are computed locally from its deserialized License.
	        return Channel.GetLicenseKeysFromPool();
        }

        public void GetRelatedLicenses(string proxyDomain, string proxyUserName, string proxyPassword)
        {
            // The argument order is domain, user name, password, unlike the activation and
            // validation methods, which take the user name first.
            Channel.GetRelatedLicenses(proxyDomain, proxyUserName, proxyPassword);
        }

        public virtual void RefreshLicensePool()
        {
            Channel.RefreshLicensePool();
        }

        public void AllocateLicenseKeys(Dictionary<string, string> licenseKeys)
        {
            // Pairs with GetAllocatedLicenseKeys, which returns a dictionary of the same
            // string-to-string shape.
            Channel.AllocateLicenseKeys(licenseKeys);
        }

        public Dictionary<string, string> GetAllocatedLicenseKeys()
        {
            return Channel.GetAllocatedLicenseKeys();
        }

        public string AllocateLicenseKeyFromPool(string userName, bool designer)
        {
            // The key returned for userName is chosen by the service; the designer flag is passed
            // through untouched.
            return Channel.AllocateLicenseKeyFromPool(userName, designer);
        }

        public virtual List<Server> AllocateServiceLicenseKeyFromPool(List<Guid> serviceId)
        {
            // Takes several service ids at once and returns the affected Server objects in one
            // reply.
            return Channel.AllocateServiceLicenseKeyFromPool(serviceId);
        }

	    public virtual bool AllocateServiceLicenseKey(Guid serviceId, string licenseKey)
        {
            return Channel.AllocateServiceLicenseKey(serviceId, licenseKey);
        }

        public List<LicensePoolLicense> UnAllocatedProductionServerLicenseKey()
        {
            return Channel.UnAllocatedProductionServerLicenseKey();
        }

        /// <summary>
        /// Not an operation of the contract, so it cannot cross the channel.
        /// </summary>
        public void UnassignServiceLicenseKeyFromPool(List<Service> services)
        {
            throw new NotSupportedException();
        }

        public List<Server> ClearServiceLicenseKey(List<Guid> serviceId)
        {
            // Takes and returns the same shapes as AllocateServiceLicenseKeyFromPool.
            return Channel.ClearServiceLicenseKey(serviceId);
        }

        public virtual string GetDesignerConcurrentKey()
        {
            return  Channel.GetDesignerConcurrentKey();
        }

        public virtual string GetRuntimeConcurrentKey()
        {
            return Channel.GetRuntimeConcurrentKey();
        }

        public virtual int GetDesignerConcurrentUserCount()
        {
            // The count and the maximum limit come from separate calls, so either can change
            // between the two reads; the same holds for the runtime pair below.
            return Channel.GetDesignerConcurrentUserCount();
        }

        public virtual int GetDesignerMaxConcurrentUserLimit()
        {
            return Channel.GetDesignerMaxConcurrentUserLimit();
        }

        public virtual int GetRuntimeConcurrentUserCount()
        {
            return Channel.GetRuntimeConcurrentUserCount();
        }

        public virtual int GetRuntimeMaxConcurrentUserLimit()
        {
            return Channel.GetRuntimeMaxConcurrentUserLimit();
        }

        public ManagementServiceConfig GetConfig()
        {
            // Returns a deserialized copy; edits to it take effect on the service only after
            // UpdateConfig.
            return Channel.GetConfig();
        }

        public virtual void UpdateConfig(ManagementServiceConfig config)
        {
            // Sends the entire config object, so every member goes with its current value, and a
            // null CertSubjectName goes as an empty string.
            Channel.UpdateConfig(config);
        }

        public virtual string GetServiceName()
        {
            return Channel.GetServiceName();
        }

        public void ResetInactivityTimeout(Guid sessionId)
        {
            Channel.ResetInactivityTimeout(sessionId);
        }

        public ArchiveFileSet[] GetArchiveFiles()
        {
           // Returns an array, unlike the List results of the other query operations.
           return Channel.GetArchiveFiles();
        }

        public void BackupFileSet(ArchiveFileSet fileset)
        {
            Channel.BackupFileSet(fileset);
        }

        public void RestoreFileSet(ArchiveFileSet fileset)
        {
            Channel.RestoreFileSet(fileset);
        }

        public void SetServiceName(Guid serviceId, string serviceName)
        {
	        Channel.SetServiceName(serviceId, serviceName);
        }

        public void SetSpnIdentity(Guid serviceId, string spnIdentity)
        {
	        Channel.SetSpnIdentity(serviceId, spnIdentity);
        }
    }
}
