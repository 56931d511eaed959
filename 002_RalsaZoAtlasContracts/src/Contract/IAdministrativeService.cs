/*
 * Declares the WCF operations for administering a server: invalidating a client session, listing
 * license sessions, pointing at a management service, setting channel security, clearing the cache
 * and reading or replacing the service configuration, on top of those inherited from
 * ICommonServerService.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using RalsaZo.Atlas.Common.LicensingUtilities;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.ServiceConfig;

namespace RalsaZo.Atlas.Contracts.Contract
{
    /// <summary>
    /// Defines Administrative service methods that is going to be access by client/server
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(ServiceConfigOData))]
    public interface IAdministrativeService : ICommonServerService
    {
        [OperationContract]
        void MarkUserAsInvalid(Guid clientSessionId);

        [OperationContract]
        List<LicenseSession> GetValidUsers();

        [OperationContract]
        void SetManagementService(string serverName, int port, string snpIdentity);

        [OperationContract]
        void SetChannelSecurity(ChannelSecurityMode securityMode, string certSubjectName);

        [OperationContract]
        void ClearCache();

        [OperationContract]
        string GetServiceName();

        /// <summary>
        /// IServiceConfig is an interface, so the contract's ServiceKnownType is what lets the
        /// serializer carry a ServiceConfigOData here and in GetServerConfig.
        /// </summary>
        [OperationContract]
        void UpdateConfig(IServiceConfig config);

        [OperationContract]
        IServiceConfig GetServerConfig();
    }
}
