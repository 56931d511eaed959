/*
 * Declares the WCF contract through which clients reach the licensing side of the management
 * service. It covers connecting to services, activating and validating licenses, tracking user
 * sessions, and handing out license keys from a pool. Every member except
 * UnassignServiceLicenseKeyFromPool is marked as an operation, so only those are exposed to remote
 * callers. The contract itself imposes no order on the calls.
 */
using RalsaZo.Atlas.Common.LicensingUtilities;

using System;
using System.Collections.Generic;

namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared.Contract
{
    using System.ServiceModel;

    using RalsaZo.Atlas.Common;
    using RalsaZo.Atlas.Common.Exceptions;
    using RalsaZo.Atlas.Common.PCL;
    using RalsaZo.Atlas.Common.PCL.ServiceType;
    using User = RalsaZo.Atlas.Common.LicensingUtilities.User;

    /// <summary>
    /// Marks the interface as a WCF service contract; only members that also carry
    /// OperationContract become callable operations on the endpoint.
    /// </summary>
    [ServiceContract]
    public interface IServerLicensing
    {
        [OperationContract]
        void ConnectToAtlasServerServices();

        [OperationContract]
        Service ConnectToAtlasServerService(Guid serviceId);  

        [OperationContract]
        License ActivateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId);

        [OperationContract]
        License ActivateManagementService(License licenseDetails, string proxyUserName, string proxyDomain, string proxyPassword);

        [OperationContract]
        License ActivateServerService(Guid serviceId, string proxyUserName, string proxyDomain, string proxyPassword);

        /// <summary>
        /// Declares ServiceNotActivatedFault as a typed fault, so an implementation can report a
        /// failed check as FaultException&lt;ServiceNotActivatedFault&gt;, which clients can catch
        /// by that type; with a void return, success is signalled simply by returning without a
        /// fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceNotActivatedFault))]
        void ValidateSession(string userName, string userDomainName, string serverName, string portNumber, Guid clientSessionId, Guid serviceId);

        [OperationContract]
        bool LicenseExist(string userName, string userDomainName);

        [OperationContract]
        License GetLicense(string userName, string userDomainName);

        [OperationContract]
        License ValidateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId);

        [OperationContract]
        License ValidateManagementServiceLicense(string proxyUserName, string proxyDomain, string proxyPassword);

        [OperationContract]
        void RemoveUsers(List<Guid> clientSessionIdList);

        [OperationContract]
        void RemoveUsersAndMarkInvalid(List<Guid> clientSessionIdList);

        /// <summary>
        /// Takes a single client session id together with a service id, unlike RemoveUsers and
        /// RemoveUsersAndMarkInvalid, which each take a list of session ids.
        /// </summary>
        [OperationContract]
        void RemoveUsersServiceSession(Guid clientSessionIdList, Guid ServiceId);

        [OperationContract]
        List<User> GetOnlineUsers();

        [OperationContract]
        List<User> GetAllUsers();

        [OperationContract]
        void DeleteLicenses(List<User> users);

        [OperationContract]
        List<LicensePoolLicense> GetLicenseKeysFromPool();

        [OperationContract]
        void GetRelatedLicenses(string proxyDomain, string proxyUserName, string proxyPassword);

        [OperationContract]
        void RefreshLicensePool();

        [OperationContract]
        void AllocateLicenseKeys(Dictionary<string, string> licenseKeys);

        [OperationContract]
        Dictionary<string, string> GetAllocatedLicenseKeys();

        [OperationContract]
        string AllocateLicenseKeyFromPool(string userName, bool designer);

        [OperationContract]
        List<Server> AllocateServiceLicenseKeyFromPool(List<Guid> serviceId);

        /// <summary>
        /// Has no OperationContract, so WCF leaves it out of the service description and remote
        /// clients cannot call it; it can be reached only through a direct reference to the
        /// implementing class.
        /// </summary>
        void UnassignServiceLicenseKeyFromPool(List<Service> services);

        [OperationContract]
        bool AllocateServiceLicenseKey(Guid serviceId, string licenseKey);

        [OperationContract]
        List<LicensePoolLicense> UnAllocatedProductionServerLicenseKey();

        [OperationContract]
        List<Server> ClearServiceLicenseKey(List<Guid> serviceId);

        [OperationContract]
        string GetDesignerConcurrentKey();

        [OperationContract]
        string GetRuntimeConcurrentKey();

        [OperationContract]
        int GetDesignerConcurrentUserCount();

        [OperationContract]
        int GetDesignerMaxConcurrentUserLimit();

        [OperationContract]
        int GetRuntimeConcurrentUserCount();

        [OperationContract]
        int GetRuntimeMaxConcurrentUserLimit();

        [OperationContract]
        string GetServiceName();

        [OperationContract]
        void ResetInactivityTimeout(Guid sessionId);
    }
}
