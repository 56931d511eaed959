using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Linq;
using Microsoft.Practices.Unity;
using RalsaZo.Atlas.Client.Shared.Proxy;
using RalsaZo.Atlas.Common.Config;
using RalsaZo.Atlas.Common.LicensingUtilities;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.ServiceType;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared.Contract;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared.Proxy;
using RalsaZo.Atlas.Tests.P001_003;
using Xunit;

namespace RalsaZo.Atlas.Tests.Licensing
{
    /// <summary>
    /// The facade's operations of ManagementResilientProxy sent over a plain (not duplex) net.tcp
    /// channel: Mono hangs a minute closing a duplex one.
    /// </summary>
    public class ManagementChannel : ManagementResilientProxy
    {
        /// <summary>
        /// The container factory below builds instances with GetUninitializedObject, so this
        /// constructor does not run there and every base field keeps its default; only Channel is
        /// set.
        /// </summary>
        public ManagementChannel() : base(null, null, null, null, null, null, null, ChannelSecurityMode.None, null) { }

        /// <summary>
        /// Must be set before any call, since every override below forwards to it.
        /// </summary>
        public ManagementServiceStandIn.IFacadeOperations Channel;

        public override License ActivateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId)
            => Channel.ActivateLicense(licenseDetails, userName, userDomainName, proxyUserName, proxyDomain, proxyPassword, clientSessionId);

        public override License ValidateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId)
            => Channel.ValidateLicense(licenseDetails, userName, userDomainName, proxyUserName, proxyDomain, proxyPassword, clientSessionId);

        public override bool LicenseExist(string userName, string userDomainName) => Channel.LicenseExist(userName, userDomainName);

        public override List<Service> GetAllowedServices(string userName) => Channel.GetAllowedServices(userName);

        public override List<UserGroup> GetUserGroups() => Channel.GetUserGroups();

        /// <summary>
        /// A channel made by ChannelFactory.CreateChannel also implements ICommunicationObject,
        /// which is what allows this cast; Close ends the channel.
        /// </summary>
        public override void CloseProxy() => ((ICommunicationObject)Channel).Close();
    }

    /// <summary>
    /// The client facade's licence and directory calls reach the management-service stand-in over
    /// net.tcp; its licence answers come from the licensing-server stand-in, which refuses.
    /// Mono's NetTcpBinding has no ReliableSession, so the binding that ResilientProxy builds throws
    /// there: the container hands the facade a ManagementChannel instead.
    /// </summary>
    [Collection("AtlasFile")]
    public class ClientFacadeLicenceTests : AtlasFileTest
    {
        private readonly ServiceHost _licensing, _management;
        private readonly ApplicationConfig _app = new ApplicationConfig();
        private readonly ClientConfig _client = new ClientConfig();
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the container that was
        /// in place before the constructor swaps it; Dispose puts it back.
        /// </summary>
        private readonly IUnityContainer _container = ClientService.Container;

        public ClientFacadeLicenceTests()
        {
            var licensingAddress = "http://127.0.0.1:" + LoopbackSoapService.FreePort() + "/";
            _licensing = new LicensingServerStandIn.LicensingServer().Start(new Uri(licensingAddress));
            Environment.SetEnvironmentVariable("ATLAS_LICENSING_SERVER", licensingAddress);
            // The shipped directory, with this machine's user put into the Sales group.
            var directory = XElement.Load(Path.Combine(Path.GetDirectoryName(typeof(ManagementServiceStandIn.ManagementService).Assembly.Location), "management.xml"));
            // Single throws unless the shipped file has exactly one UserGroup named Sales.
            directory.Elements("UserGroup").Single(g => (string)g.Attribute("Name") == "Sales").Add(new XElement("User", Environment.UserName));
            // _root is only a path until now, and XElement.Save fails if the folder is missing.
            Directory.CreateDirectory(_root);
            directory.Save(Path.Combine(_root, "management.xml"));
            _app.ManagementServiceServer = "127.0.0.1";
            // A second FreePort call, so the management port is separate from the licensing one.
            _app.ManagementServicePort = LoopbackSoapService.FreePort();
            _app.SecurityMode = ChannelSecurityMode.None;
            _management = new ManagementServiceStandIn.ManagementService(Path.Combine(_root, "management.xml")).Start("127.0.0.1", _app.ManagementServicePort);
            var address = new EndpointAddress(string.Format("net.tcp://127.0.0.1:{0}/ManagementService", _app.ManagementServicePort));
            // With Unity's default transient lifetime, every resolve of IManagementService runs
            // this factory and gets a new proxy with a new channel.
            ClientService.Container = new UnityContainer().RegisterType<IManagementService>(new InjectionFactory(c =>
            {
                var proxy = (ManagementChannel)FormatterServices.GetUninitializedObject(typeof(ManagementChannel));
                // SecurityMode.None matches the ChannelSecurityMode.None set in _app.
                proxy.Channel = new ChannelFactory<ManagementServiceStandIn.IFacadeOperations>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
                return proxy;
            }));
            _client.ServiceLogonDetails.UserName = "alice";
            _client.ServiceLogonDetails.Password = "";
        }

        public override void Dispose()
        {
            // The container goes back first, so later tests that resolve through ClientService get
            // the original registrations.
            ClientService.Container = _container;
            _management.Close();
            _licensing.Close();
            Environment.SetEnvironmentVariable("ATLAS_LICENSING_SERVER", null);
            base.Dispose();
        }

        [Fact]
        public void LicenceCalls_ReachTheManagementServiceAndComeBackRefused()
        {
            var activated = ClientService.Activate(new License { LicenseKey = "MADE-UP-KEY", HardwareId = "hw" }, _client, _app, Guid.NewGuid());
            Assert.Equal("Incorrect activation key", activated.ErrorMsg);

            Assert.False(ClientService.LicenseExist(_client, _app));

            // Nothing was activated above, so validation returns the activation prompt and no
            // licence document.
            var validated = ClientService.ValidateLicense(_client, _app, Guid.NewGuid());
            Assert.Equal("Please activate your copy of Atlas.", validated.ErrorMsg);
            Assert.Null(validated.LicenseDoc);
        }

        [Fact]
        public void DirectoryCalls_AnswerFromTheManagementConfiguration()
        {
            // Assert.Equal compares the arrays in order, so the groups must come back as Finance,
            // then Sales.
            Assert.Equal(new[] { "Finance", "Sales" }, ClientService.GetUserGroups(_app, _client).Select(g => g.Name).ToArray());

            var services = ClientService.GetAllowedServices(_app, _client);

            // The expected instance depends on management.xml as the constructor changed it.
            Assert.Equal(new[] { "Orders" }, services.Select(s => s.InstanceName).ToArray());
        }
    }
}
