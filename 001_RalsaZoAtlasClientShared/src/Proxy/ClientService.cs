/*
 * Static entry point to the client-side service proxies. The static constructor sets up a Unity
 * container that builds the client and management proxies. A single client proxy is cached in
 * _client, is shared by Client, Login and the per-service logon calls, and is cleared again by
 * LogOff or by a failure in Client. Each management call resolves a new proxy from the configured
 * server and the caller's credentials, makes one call and closes that proxy in a finally block.
 * Client or Login must run before DataConnections, GetClientConfig or IndividualServiceLogOff,
 * because those three use _client directly.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Client;
using RalsaZo.Atlas.Common.Config;
using RalsaZo.Atlas.Common.Exceptions;
using RalsaZo.Atlas.Common.LicensingUtilities;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Client;
using RalsaZo.Atlas.Common.PCL.ServiceType;
using RalsaZo.Atlas.Contracts.Contract;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared.Contract;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared.Proxy;
using Microsoft.Practices.Unity;

namespace RalsaZo.Atlas.Client.Shared.Proxy
{
    public static class ClientService
    {
        static ClientService()
        {
            Container = new UnityContainer();
            // Both proxies are registered without a lifetime manager, so each Resolve builds a
            // new instance.
            Container.RegisterType<IAtlasClientService,ClientServiceResilientProxy>();
            Container.RegisterType<IManagementService, ManagementResilientProxy>();
        }
        
        
        //' Static Properties ////////////////////////////////////////////////////////
        public static IUnityContainer Container { get; set; }

        //' Static Functions  ////////////////////////////////////////////////////////
        public static IManagementService CreateMangementServiceProxy(string proxyUserName, string proxyDomain, string proxyPassword, ApplicationConfig applicationConfig)
        {
            // A value reaches the constructor only when the ParameterOverride name matches a
            // ManagementResilientProxy constructor parameter. A null password or certificate
            // subject is sent as an empty string, and the port is passed as text.
            return Container.Resolve<IManagementService>(
                        new ParameterOverride("proxyReference", new InjectionParameter<IManagementEvents>(null)),
                        new ParameterOverride("licensingServerName", applicationConfig.ManagementServiceServer),
                        new ParameterOverride("licensingServerPort", applicationConfig.ManagementServicePort.ToString()),
                        new ParameterOverride("licensingServerSpnIdentity", applicationConfig.ManagementServiceSpnIdentity),
                        new ParameterOverride("domain", proxyDomain),
                        new ParameterOverride("userName", proxyUserName),
                        new ParameterOverride("password", proxyPassword ?? string.Empty),
                        new ParameterOverride("securityMode", applicationConfig.SecurityMode),
                        new ParameterOverride("certSubjectName", applicationConfig.CertificateSubjectName ?? string.Empty)
                  );
            
        }

        public static ClientServiceResilientProxy CreateClientServiceProxy()
        {

            try{
            // Uses the parameterless constructor when Container has been set to null. The as cast
            // gives null if IAtlasClientService is registered to a type other than
            // ClientServiceResilientProxy.
            return Container == null ? new ClientServiceResilientProxy() : Container.Resolve<IAtlasClientService>() as ClientServiceResilientProxy;
            }
            catch (ResolutionFailedException ex)
            {
                // Rethrows the error that occurred inside construction, so callers see that error
                // instead of Unity's wrapper.
                throw ex.InnerException;
            }
        }

        public static NetNamedPipeBinding NamedPipeBinding(ConnectionSettings connectionSettings)
        {
            // Builds a buffered named-pipe binding with transaction flow off. Timeouts, buffer
            // sizes and reader quotas come from connectionSettings, and the connection limit is
            // fixed at 10.
            return new NetNamedPipeBinding
            {              
                CloseTimeout = connectionSettings.CloseTimeout,
                OpenTimeout = connectionSettings.OpenTimeout,
                ReceiveTimeout = connectionSettings.ReceiveTimeout,
                SendTimeout = connectionSettings.SendTimeout,
                TransactionFlow = false,
                TransferMode = TransferMode.Buffered,
                TransactionProtocol = TransactionProtocol.OleTransactions,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MaxBufferPoolSize = connectionSettings.MaxBufferPoolSize,
                MaxBufferSize = connectionSettings.MaxBufferSize,
                MaxConnections = 10,
                MaxReceivedMessageSize = connectionSettings.MaxReceivedMessageSize,
                ReaderQuotas = {
                    MaxDepth = connectionSettings.ReaderQuotasMaxDepth,
                    MaxStringContentLength = connectionSettings.ReaderQuotasMaxStringContentLength,
                    MaxArrayLength = connectionSettings.ReaderQuotasMaxArrayLength,
                    MaxBytesPerRead = connectionSettings.ReaderQuotasMaxBytesPerRead,
                    MaxNameTableCharCount = connectionSettings.ReaderQuotasMaxNameTableCharCount
                }
            };
        }

        //' Class-level Fields ////////////////////////////////////////////////////////
        private static ClientServiceResilientProxy _client = null;

        //' Public Shared Methods ///////////////////////////////////////////////////
        public static ClientServiceResilientProxy Client(bool logginRequired = true)
        {
            // Always asks for an exception, so a logged-out proxy throws LoginRequiredException
            // whenever logginRequired is true.
            return Client(true, logginRequired);
        }

        public static ClientServiceResilientProxy Client(bool raiseException, bool logginRequired = true)
        {
            try
            {
                
                // Creates the proxy on first use. The same instance then serves every later call
                // until LogOff or a failure clears it.
                if (_client == null) {
                    _client = CreateClientServiceProxy();
                }

                // Throws only when both flags are true and the proxy is not logged on. With
                // raiseException false, a logged-out proxy is returned as it is.
                if ((_client != null && logginRequired && !_client.IsLoggedOn()) && raiseException)
                    throw new LoginRequiredException();

                return _client;
            }

            catch
            {
                // Any failure, including the LoginRequiredException above, drops the cached proxy,
                // so the next call builds a new one.
                _client = null;
                throw;
            }
        }

        public static IList<Service> DataConnections()
        {
            // Uses _client without a null check, so Client or Login must have created it first.
            return _client.DataConnections();
        }

        public static ClientConfig GetClientConfig()
        {
            return _client.GetClientConfig();
        }

        public static Dictionary<Guid, LogonResult> Login(ApplicationConfig applicationConfig, ClientConfig clientConfig)
        {
            // This stays null when the proxy is already logged on, so a null return means this
            // call attempted no new logon.
            Dictionary<Guid, LogonResult> logonResultDictionary = null;

            if (_client == null) {
                _client = CreateClientServiceProxy();
            }

            if (_client != null && !_client.IsLoggedOn()) {
                // Writes the machine user and domain into the caller's clientConfig before the
                // logon, so that object is changed.
                clientConfig.ServiceLogonDetails.MachineUserName = MachineInfo.GetMachineUserName();
                clientConfig.ServiceLogonDetails.MachineUserDomainName = MachineInfo.GetDomainName(applicationConfig.SecurityMode);
                // The current thread's culture goes to the service together with both configs.
                logonResultDictionary = _client.Logon(System.Threading.Thread.CurrentThread.CurrentCulture, applicationConfig, clientConfig);
            }

            return logonResultDictionary;
        }

        public static LogonResult IndividualServiceLogin(Service service, ServicesLogonDetails servicelogonDetails)
        {
            LogonResult logonResult = null;

            // Returns null without calling the service when there is no proxy or the proxy is not
            // logged on.
            if (_client != null && _client.IsLoggedOn())
            {
                logonResult = _client.LogonService(service, servicelogonDetails);
            }

            return logonResult;
        }

        public static bool IndividualServiceLogOff(Guid serviceId)
        {
            // Uses _client without a null check, like DataConnections.
            return _client.LogoffServerServiceConnection(serviceId);
        }

        public static void ExtractUserNameAndDomain(string userNameAndDomain, out string domain, out string username)
        {
            if (userNameAndDomain.Contains("\\"))
            {
                domain = userNameAndDomain.Split('\\')[0];
                username = userNameAndDomain.Split('\\')[1];
            }
            else
            {
                // Without a backslash, the domain of the current process's user is assumed.
                domain = Environment.UserDomainName;
                username = userNameAndDomain;
            }
        }

        public static bool IsLoggedIn()
        {
            bool loggedIn = false;

            if (_client != null)
            {
                loggedIn = _client.IsLoggedOn();
            }
            
            return loggedIn;
        }

        public static License Activate(License licenseDetails, ClientConfig clientConfig, ApplicationConfig applicationConfig, Guid clientSessionId)
        {
            string username;
            string domain;
            // The service credentials from clientConfig serve twice: they build the management
            // proxy and they are passed to the call itself.
            ExtractUserNameAndDomain(clientConfig.ServiceLogonDetails.UserName, out domain, out username);

            var mgmtService = CreateMangementServiceProxy(username, domain, clientConfig.ServiceLogonDetails.Password, applicationConfig);

            try
            {
                // Sends the machine user from MachineInfo.GetUserName together with the service
                // user, domain and password.
                return mgmtService.ActivateLicense(licenseDetails, MachineInfo.GetUserName(), MachineInfo.GetDomainName(applicationConfig.SecurityMode), username, domain, clientConfig.ServiceLogonDetails.Password, clientSessionId);
            }
            catch (EndpointNotFoundException)
            {
                // An unreachable management endpoint becomes a FaultException that carries a
                // ServiceConnectionException, so callers handle it like a service fault.
                var ex = new ServiceConnectionException();
                throw new FaultException<ServiceConnectionException>(ex, new FaultReason(ex.Message));
            }
            finally
            {
                ((IResilientProxy)mgmtService).CloseProxy();
            }
        }

        public static License ValidateLicense(ClientConfig clientConfig, ApplicationConfig applicationConfig, Guid clientSessionId)
        {
            string username;
            string domain;
            ExtractUserNameAndDomain(clientConfig.ServiceLogonDetails.UserName, out domain, out username);

            var mgmtService = CreateMangementServiceProxy(username, domain, clientConfig.ServiceLogonDetails.Password, applicationConfig);

            try
            {
                // Same pattern as Activate, but it sends an empty License and takes the machine
                // user from GetMachineUserName.
                return mgmtService.ValidateLicense(new License(),MachineInfo.GetMachineUserName(), MachineInfo.GetDomainName(applicationConfig.SecurityMode), username, domain, clientConfig.ServiceLogonDetails.Password, clientSessionId);
            }
            catch (EndpointNotFoundException)
            {
                var ex = new ServiceConnectionException();
                throw new FaultException<ServiceConnectionException>(ex, new FaultReason(ex.Message));
            }
            finally
            {
                ((IResilientProxy)mgmtService).CloseProxy();
            }

        }

        public static bool LicenseExist(ClientConfig clientConfig, ApplicationConfig applicationConfig)
        {
            string username;
            string domain;
            ExtractUserNameAndDomain(clientConfig.ServiceLogonDetails.UserName, out domain, out username);

            var mgmtService = CreateMangementServiceProxy(username, domain, clientConfig.ServiceLogonDetails.Password, applicationConfig);

            try
            {
                // The check uses only the machine user and domain; the service credentials serve
                // only to build the proxy.
                return mgmtService.LicenseExist(MachineInfo.GetMachineUserName(),MachineInfo.GetDomainName(applicationConfig.SecurityMode));
            }
            catch (EndpointNotFoundException)
            {
                var ex = new ServiceConnectionException();
                throw new FaultException<ServiceConnectionException>(ex, new FaultReason(ex.Message));
            }
            finally
            {
                ((IResilientProxy)mgmtService).CloseProxy();
            }

        }

        public static IList<Service> GetAllowedServices(ApplicationConfig applicationConfig, ClientConfig clientConfig)
        {
            string username;
            string domain;
            ExtractUserNameAndDomain(clientConfig.ServiceLogonDetails.UserName, out domain, out username);

            var mgmtService = CreateMangementServiceProxy(username, domain, clientConfig.ServiceLogonDetails.Password, applicationConfig);

            IList<Service> services;
            // Unlike the license calls, this method does not convert an unreachable endpoint; the
            // exception propagates after the proxy is closed.
            try
            {
                // In Active Directory mode the user is sent together with its domain, and
                // otherwise the machine user name is sent alone.
                services = mgmtService.GetAllowedServices(applicationConfig.SecurityMode == ChannelSecurityMode.ActiveDirectory
                    ? MachineInfo.GetAdUserNameWithDomain(applicationConfig.SecurityMode)
                    : MachineInfo.GetMachineUserName());

                foreach (var service in services)
                {
                    // Changes the returned objects in place. InstanceName SQL01 with Alias Sales
                    // becomes Sales, and an empty or null alias leaves the name unchanged.
                    service.InstanceName = string.IsNullOrEmpty(service.Alias) ? service.InstanceName : service.Alias;
                }
            }
            finally
            {
                ((IResilientProxy)mgmtService).CloseProxy();
            }
            return services;
        }

        public static IList<UserGroup> GetUserGroups(ApplicationConfig applicationConfig, ClientConfig clientConfig)
        {
            string username;
            string domain;
            ExtractUserNameAndDomain(clientConfig.ServiceLogonDetails.UserName, out domain, out username);

            var mgmtService = CreateMangementServiceProxy(username, domain, clientConfig.ServiceLogonDetails.Password, applicationConfig);
            try
            {
                return mgmtService.GetUserGroups();
            }
            finally
            {
                ((IResilientProxy)mgmtService).CloseProxy();
            }
        }
     
        private static ManagementServiceConfig GetManagementServiceConfig(ApplicationConfig applicationConfig, ClientConfig clientConfig)
        {
            string username;
            string domain;
            ExtractUserNameAndDomain(clientConfig.ServiceLogonDetails.UserName, out domain, out username);

            var mgmtService = CreateMangementServiceProxy(username, domain, clientConfig.ServiceLogonDetails.Password, applicationConfig);
            try
            {
                return mgmtService.GetConfig();
            }
            finally
            {
                ((IResilientProxy)mgmtService).CloseProxy();
            }
        }

        public static void LogOff()
        {
            // Does nothing when there is no proxy. Otherwise it logs off, closes the channel and
            // clears the cache, so the next Client or Login builds a new proxy.
            if (_client != null)
            {
                // If Logoff throws, CloseProxy and the reset are skipped and the cached proxy
                // stays in place.
                _client.Logoff();
                _client.CloseProxy();
                _client = null;
            }          
        }

     
    }
}
