/*
 * Defines the callbacks the management service pushes to connected clients: online user changes,
 * error and info messages, license pool changes, concurrent user counts and limits, service
 * license updates, forced disconnects and service renames. IManagementService names this interface
 * as its CallbackContract, so a client must supply an implementation through its InstanceContext.
 */
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.ServiceType;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared.Contract
{
    /// <summary>
    /// Events raised by the management service
    /// </summary>
    public interface IManagementEvents
    {
        #region - Error Notifications -

        /// <summary>
        /// Every operation here is one-way, so the service sends without waiting for a reply, each
        /// method returns void, and an exception thrown on the client side is not reported back to
        /// the service.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnOnlineUserListChanged(List<RalsaZo.Atlas.Common.LicensingUtilities.User> onlineUsers);

        [OperationContract(IsOneWay = true)]
        void OnErrorMsg(string errorMsg);

        [OperationContract(IsOneWay = true)]
        void OnInfoMsg(string infoMsg);

        [OperationContract(IsOneWay = true)]
        void OnLicensePoolChange(List<LicensePoolLicense> licensePool);

        [OperationContract(IsOneWay = true)]
        void OnDesignerConcurrentUserCountChange(int count);

        [OperationContract(IsOneWay = true)]
        void OnDesignerMaxConcurrentUserLimitChange(int max);

        [OperationContract(IsOneWay = true)]
        void OnRuntimeConcurrentUserCountChange(int count);

        [OperationContract(IsOneWay = true)]
        void OnRuntimeMaxConcurrentUserLimitChange(int max);

        [OperationContract(IsOneWay = true)]
        void OnServicesLicenseUpdated(List<Server> services);

        [OperationContract(IsOneWay = true)]
        void OnForceDisconnectByOtherUser(string clientSessionId, string userName);

        [OperationContract(IsOneWay = true)]
        void OnSetServiceName(Guid serviceId, string serviceName);

        #endregion
    }
}
