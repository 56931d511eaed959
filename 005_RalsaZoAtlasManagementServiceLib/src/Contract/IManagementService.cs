/*
 * Declares the duplex contract that clients use to reach the management service, plus the
 * EventType flags for choosing which notifications to receive. The contract inherits licensing
 * operations from IServerLicensing and subscription operations from IManagementServiceCallbacks.
 * It adds session connect and disconnect, service and user group administration, configuration,
 * backup and restore, and service name and SPN updates. Replies that the service initiates arrive
 * on IManagementEvents.
 */
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.ServiceType;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared.Contract
{
    /// <summary>
    /// Flags to indicate the events to filter for when subscribing to events on the management sevice
    /// </summary>
    [Flags]
    public enum EventType
    {
        /// <summary>
        /// Each value is a distinct power of two, so masks combine with bitwise OR; for example,
        /// Error | Info is 6, and 2047 selects all eleven events. Each flag corresponds to one
        /// callback on IManagementEvents.
        /// </summary>
        OnlineUserListChange                      = 1,
        Error                                     = 2,
        Info                                      = 4,
        LicensePoolChange                         = 8,
        DesignerConcurrentUserCountChange         = 16,
        DesignerMaxConcurrentUserLimitChange      = 32,
        RuntimeConcurrentUserCountChange          = 64,
        RuntimeMaxConcurrentUserLimitChange       = 128,
        ServicesLicenseUpdated                    = 256,
        ForceDisconnectByOtherUser                = 512,
        SetServiceName                            = 1024
    }

    /// <summary>
    /// Management service contract
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IManagementEvents))]
    public interface IManagementService : IServerLicensing, IManagementServiceCallbacks
    {
        /// <summary>
        /// Because this is a WCF operation with an out parameter, currentUserName comes back in the
        /// reply message together with the bool result.
        /// </summary>
        [OperationContract]
        bool ConnectToMgtService(string clientSessionId, string userName, bool forceTakeover, out string currentUserName);

        [OperationContract]
        bool IsCurrentClientSession(string clientSessionId);

        [OperationContract]
        void DisconnectFromMgtService(string clientSessionId);

        [OperationContract]
        void KeepConnection();

        #region - Service -

        [OperationContract]
        void AddServices(List<Server> servers);

        [OperationContract]
        void UpdateService(Service service);

        [OperationContract]
        void RemoveService(Service service);

        [OperationContract]
        List<Server> GetServices();

        [OperationContract]
        List<Service> GetAllowedServices(string userName);

        [OperationContract]
        bool IsAllowedAccess(string userName, Guid serviceId);

        [OperationContract]
        void AddUserGroupsToService(Service service, List<Guid> userGroupList);

        [OperationContract]
        void AddUpdateUserGroup(List<UserGroup> userGroupsList);

        [OperationContract]
        void RemoveUserGroup(UserGroup userGroup);

        [OperationContract]
        List<UserGroup> GetUserGroups();

        /// <summary>
        /// serviceId is a string here, while IsAllowedAccess takes a Guid, so callers must pass the
        /// Guid as text.
        /// </summary>
        [OperationContract]
        List<UserGroup> GetUserGroupsForUser(string userName, string serviceId);

        [OperationContract]
        void RemoveUserGroupsFromService(Service service, List<Guid> userGroupList);

        [OperationContract]
        void RemoveServer(Server server);
        #endregion


        [OperationContract]
        ManagementServiceConfig GetConfig();

        [OperationContract]
        void UpdateConfig(ManagementServiceConfig config);
        
        #region Backup and Restore

        [OperationContract]
        ArchiveFileSet[] GetArchiveFiles();

        [OperationContract]
        void BackupFileSet(ArchiveFileSet fileset);

        [OperationContract]
        void RestoreFileSet(ArchiveFileSet fileset);

        /// <summary>
        /// These two operations sit inside the backup region but are ordinary request-reply calls
        /// keyed by service Guid.
        /// </summary>
        [OperationContract]
        void SetServiceName(Guid serviceId,string serviceName);

        [OperationContract]
        void SetSpnIdentity(Guid serviceId, string spnIdentity);

        #endregion
    }
}
