/*
 * Client-side WCF proxy for IAdministrativeService whose methods each pass their arguments
 * unchanged to ClientBase.Channel and return the reply, so server faults and communication errors
 * reach the caller as exceptions. The constructor decides the endpoint: the parameterless one uses
 * the default client endpoint from the application configuration, the string one a named
 * configuration endpoint, and the third an explicit binding and address, the shape ResilientProxy
 * creates through Activator.CreateInstance. The client keeps no state of its own beyond what
 * ClientBase holds.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using RalsaZo.Atlas.Common.Config;
using RalsaZo.Atlas.Common.LicensingUtilities;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.ServiceConfig;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Contracts.Contract;

namespace RalsaZo.Atlas.Contracts.Proxy
{
    public class AdministrativeServiceClient : ClientBase<IAdministrativeService>, IAdministrativeService
    {
        public AdministrativeServiceClient()
        {
        }

        public AdministrativeServiceClient(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public AdministrativeServiceClient(Binding binding, EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        public void MarkUserAsInvalid(Guid clientSessionId)
        {
            Channel.MarkUserAsInvalid(clientSessionId);
        }

        public List<LicenseSession> GetValidUsers()
        {
            return Channel.GetValidUsers();
        }

        public void SetManagementService(string serverName, int port, string snpIdentity)
        {
            Channel.SetManagementService(serverName, port, snpIdentity);
        }

        public void SetChannelSecurity(ChannelSecurityMode securityMode, string certSubjectName)
        {
            Channel.SetChannelSecurity(securityMode, certSubjectName);
        }

        /// <summary>
        /// IAdministrativeService does not declare GetDataPlatform itself, so this call reaches the
        /// operation inherited from ICommonServerService over the same channel.
        /// </summary>
        public DataPlatform GetDataPlatform()
        {
            return Channel.GetDataPlatform();
        }

        public void ClearCache()
        {
            Channel.ClearCache();
        }

        public string GetServiceName()
        {
            return Channel.GetServiceName();
        }

        public void UpdateConfig(IServiceConfig config)
        {
            Channel.UpdateConfig(config);
        }

        public IServiceConfig GetServerConfig()
        {
            return Channel.GetServerConfig();
        }
    }
}
