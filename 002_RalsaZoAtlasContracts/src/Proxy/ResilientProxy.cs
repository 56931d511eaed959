using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Client;
using RalsaZo.Atlas.Contracts.Contract;

namespace RalsaZo.Atlas.Contracts.Proxy
{
    public abstract class ResilientProxy<TProxy, TChannel> : IResilientProxy where TProxy : ClientBase<TChannel>
                                                                             where TChannel : class
    {
        /// <summary>
        /// Public so the same binding settings can be used outside this class; it returns a fresh
        /// binding on every call, so changing one instance never affects another.
        /// </summary>
        public static Binding InitializeServerBinding(ChannelSecurityMode securityMode)
        {
            return CreateNetTcpBinding(securityMode);
        }

        private static NetTcpBinding CreateNetTcpBinding(ChannelSecurityMode securityMode)
        {
            // With reliable sessions disabled, the Ordered and InactivityTimeout values set below
            // have no effect.
            const bool reliableSessionEnabled = false;

            var binding = new NetTcpBinding
            {
                TransactionFlow = false,
                TransactionProtocol = TransactionProtocol.OleTransactions,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                ListenBacklog = 10,
                MaxBufferPoolSize = ConnectionSettings.DefaultMaxBufferPoolSize,
                MaxBufferSize = ConnectionSettings.DefaultMaxBufferSize,
                MaxConnections = 10,
                MaxReceivedMessageSize = ConnectionSettings.DefaultMaxReceivedMessageSize,
                TransferMode = TransferMode.Buffered,
                ReaderQuotas =
                {
                    MaxDepth = ConnectionSettings.DefaultReaderQuotasMaxDepth,
                    MaxStringContentLength = ConnectionSettings.DefaultReaderQuotasMaxStringContentLength,
                    MaxArrayLength = ConnectionSettings.DefaultReaderQuotasMaxArrayLength,
                    MaxBytesPerRead = ConnectionSettings.DefaultReaderQuotasMaxBytesPerRead,
                    MaxNameTableCharCount = ConnectionSettings.DefaultReaderQuotasMaxNameTableCharCount
                },
                ReliableSession =
                {
                    Ordered = true,
                    InactivityTimeout = new TimeSpan(0, 10, 0),
                    Enabled = reliableSessionEnabled
                }
            };

            // A value not listed here falls through the switch and leaves the binding's own
            // default security settings.
            switch (securityMode)
            {
                // Windows credentials over transport security with encryption and signing; the
                // credentials themselves are set on the proxy in InitializeAtlasServerClient.
                case ChannelSecurityMode.ActiveDirectory:
                    binding.Security.Mode = SecurityMode.Transport;
                    binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                    binding.Security.Transport.ProtectionLevel = ProtectionLevel.EncryptAndSign;
                    binding.Security.Message.ClientCredentialType = MessageCredentialType.Windows;
                    break;
                case ChannelSecurityMode.Certificate:
                    // Certificate mode still uses transport security on the wire; the client is
                    // identified by the certificate set in InitializeAtlasServerClient, not by
                    // Windows credentials.
                    binding.Security.Mode = SecurityMode.Transport;
                    // None Client not using clientCredential to authenticate to server  
                    binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
                    // Client Not using mclientCredential to authenticate a server 
                    binding.Security.Message.ClientCredentialType = MessageCredentialType.None;
                    break;
                case ChannelSecurityMode.None:
                    binding.Security.Mode = SecurityMode.None;
                    // None Client not using clientCredential to authenticate to server  
                    binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
                    // Client Not using mclientCredential to authenticate a server 
                    binding.Security.Message.ClientCredentialType = MessageCredentialType.None;
                    break;
            }

            return binding;
        }

        /// <summary>
        /// Does nothing while Proxy is null; it does not set Proxy back to null, so the disposed
        /// client stays reachable through the property.
        /// </summary>
        public virtual void CloseProxy()
        {
            if (Proxy != null)
            {
                try
                {
                    // Close on a closing, closed or faulted channel would throw or hang, so those
                    // states go straight to Abort.
                    if (Proxy.State == CommunicationState.Closing ||
                        Proxy.State == CommunicationState.Closed ||
                        Proxy.State == CommunicationState.Faulted)
                    {
                        Proxy.Abort();
                    }
                    else
                    {
                        Proxy.Close();
                    }
                }
                catch (CommunicationException)
                {
                    // Any exception from Close, whether a communication error, a timeout or
                    // anything else, ends in Abort, so the channel is torn down even when the
                    // graceful close fails.
                    Proxy.Abort();
                }
                catch (TimeoutException)
                {
                    Proxy.Abort();
                }
                catch (Exception)
                {
                    Proxy.Abort();
                }
            }
        }

        public virtual TProxy Proxy { get; set; }

        protected void ShieldInstance()
        {
            // Proxy must already be set. Reading InnerChannel creates the channel, and the handler
            // stays attached to that channel only, so a replacement proxy needs this call again.
            Proxy.InnerChannel.Faulted += (b, c) => { HandleFaultedInstance(); };
        }

        protected void InitializeAtlasServerClient(string serverName, string portNumber, string spnIdentity,
            string domain, string userName, string password, ChannelSecurityMode securityMode, string certSubjectName)
        {
            var binding = InitializeServerBinding(securityMode);

            var serviceName = typeof(TChannel) == typeof(IAtlasServerService)
                ? "AtlasServerService"
                : "AdministrativeService";

            EndpointAddress endpointAddress = null;
            // ActiveDirectory and None check the server against the SPN identity; Certificate checks it
            // against a DNS identity equal to the host name.
            if (securityMode == ChannelSecurityMode.ActiveDirectory ||
                securityMode == ChannelSecurityMode.None)
            {
                endpointAddress =
                    new EndpointAddress(
                        new Uri($"net.tcp://{serverName}:{portNumber}/{serviceName}"),
                        EndpointIdentity.CreateSpnIdentity(spnIdentity));
            }
            else
            {
                endpointAddress =
                    new EndpointAddress(
                        new Uri($"net.tcp://{serverName}:{portNumber}/{serviceName}"),
                        EndpointIdentity.CreateDnsIdentity(serverName));
            }

            // The timeouts are set before the proxy is built from this binding, so its channel
            // factory is created with them.
            binding.CloseTimeout = ConnectionSettings.DefaultCloseTimeout;
            binding.OpenTimeout = ConnectionSettings.DefaultOpenTimeout;
            binding.SendTimeout = ConnectionSettings.DefaultSendTimeout;
            binding.ReceiveTimeout = ConnectionSettings.DefaultReceiveTimeout;
          
            // TProxy needs a public (Binding, EndpointAddress) constructor, or
            // Activator.CreateInstance throws here.
            Proxy = Activator.CreateInstance(typeof(TProxy), binding, endpointAddress) as TProxy;
            if (securityMode == ChannelSecurityMode.ActiveDirectory)
            {
                // With an empty user name no explicit credential is set, and the channel keeps its
                // default Windows credentials.
                if (!string.IsNullOrEmpty(userName))
                    Proxy.ClientCredentials.Windows.ClientCredential = new NetworkCredential(userName, password, domain);
            }
            else if (securityMode == ChannelSecurityMode.Certificate)
            {
                // Looks the certificate up by subject name in the local machine's personal store;
                // certSubjectName must match a certificate there.
                Proxy.ClientCredentials.ClientCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My,
                    X509FindType.FindBySubjectName, certSubjectName);
            }

            // This runs before ShieldInstance, whose access to InnerChannel creates the channel
            // from this factory.
            Common.CustomWCFAttributes.DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(Proxy.ChannelFactory);

            ShieldInstance();
        }

        /// <summary>
        /// Runs on the thread that raises the channel's Faulted event, after the proxy can no
        /// longer be used for calls.
        /// </summary>
        protected abstract void HandleFaultedInstance();
    }
}
