// Stand-in for the management service, an outside Windows service not in this repository. It
// serves, over unsecured net.tcp (what Mono's WCF can host), only the operations that the client
// facade (001 ClientService) calls. Licences go through LicUtil to the licensing server, which
// refuses them; services and user groups come from management.xml beside the program.
namespace ManagementServiceStandIn
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.Xml.Linq;
    using RalsaZo.Atlas.Common;
    using RalsaZo.Atlas.Common.LicensingUtilities;
    using RalsaZo.Atlas.Common.PCL;
    using RalsaZo.Atlas.Common.PCL.ServiceType;
    using RalsaZo.Atlas.ManagementServiceLibrary.Shared;
    using User = RalsaZo.Atlas.ManagementServiceLibrary.Shared.User;

    /// <summary>The facade's operations of IManagementService, under the actions the client sends.</summary>
    [ServiceContract(Name = "IManagementService", Namespace = "http://tempuri.org/")]
    public interface IFacadeOperations
    {
        [OperationContract(Action = "http://tempuri.org/IServerLicensing/ActivateLicense", ReplyAction = "http://tempuri.org/IServerLicensing/ActivateLicenseResponse")]
        License ActivateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId);

        [OperationContract(Action = "http://tempuri.org/IServerLicensing/LicenseExist", ReplyAction = "http://tempuri.org/IServerLicensing/LicenseExistResponse")]
        bool LicenseExist(string userName, string userDomainName);

        [OperationContract(Action = "http://tempuri.org/IServerLicensing/ValidateLicense", ReplyAction = "http://tempuri.org/IServerLicensing/ValidateLicenseResponse")]
        License ValidateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId);

        [OperationContract(Action = "http://tempuri.org/IManagementService/GetAllowedServices", ReplyAction = "http://tempuri.org/IManagementService/GetAllowedServicesResponse")]
        List<Service> GetAllowedServices(string userName);

        [OperationContract(Action = "http://tempuri.org/IManagementService/GetUserGroups", ReplyAction = "http://tempuri.org/IManagementService/GetUserGroupsResponse")]
        List<UserGroup> GetUserGroups();
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class ManagementService : IFacadeOperations
    {
        private readonly XElement _directory;

        public ManagementService(string directoryFile)
        {
            _directory = XElement.Load(directoryFile);
        }

        public License ActivateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId)
        {
            return LicUtil.ActivateLicense(licenseDetails, userName, userDomainName, proxyUserName, proxyDomain, proxyPassword,
                AtlasFile.AtlasIOLocation.Common, false, true, string.Empty, string.Empty);
        }

        public bool LicenseExist(string userName, string userDomainName)
        {
            return LicUtil.GetLicenseFile(userName, userDomainName, AtlasFile.AtlasIOLocation.Common) != null;
        }

        public License ValidateLicense(License licenseDetails, string userName, string userDomainName, string proxyUserName, string proxyDomain, string proxyPassword, Guid clientSessionId)
        {
            return LicUtil.ValidateLicense(licenseDetails, userName, userDomainName, proxyUserName, proxyDomain, proxyPassword,
                AtlasFile.AtlasIOLocation.Common, false, true, string.Empty);
        }

        public List<Service> GetAllowedServices(string userName)
        {
            var groups = GetUserGroups().Where(g => g.Users.Any(u => u.UserName.Equals(userName, StringComparison.OrdinalIgnoreCase)))
                .Select(g => g.Name).ToList();
            return _directory.Elements("Service")
                .Where(s => ((string)s.Attribute("Groups")).Split(' ').Intersect(groups).Any())
                .Select(s => (Service)new ODataService
                {
                    Id = (Guid)s.Attribute("Id"),
                    InstanceName = (string)s.Attribute("InstanceName"),
                    DataPlatform = (DataPlatform)Enum.Parse(typeof(DataPlatform), (string)s.Attribute("DataPlatform")),
                    Port = (int)s.Attribute("Port"),
                }).ToList();
        }

        public List<UserGroup> GetUserGroups()
        {
            return _directory.Elements("UserGroup").Select(g => new UserGroup((Guid)g.Attribute("Id"))
            {
                Name = (string)g.Attribute("Name"),
                Users = g.Elements("User").Select(u => new User { UserName = u.Value }).ToList(),
            }).ToList();
        }

        /// <summary>Hosts the service at net.tcp://host:port/ManagementService, the address the client builds.</summary>
        public ServiceHost Start(string host, int port)
        {
            var serviceHost = new ServiceHost(this, new Uri(string.Format("net.tcp://{0}:{1}/ManagementService", host, port)));
            serviceHost.AddServiceEndpoint(typeof(IFacadeOperations), new NetTcpBinding(SecurityMode.None), string.Empty);
            serviceHost.Open();
            return serviceHost;
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : RalsaZo.Atlas.Common.ServiceConfig.ServiceConfigManagement.DefaultPort;
            var directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "management.xml");
            using (new ManagementService(directory).Start("127.0.0.1", port))
            {
                Console.WriteLine("Management service stand-in at net.tcp://127.0.0.1:" + port + "/ManagementService; Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}
