/*
 * Tests the client proxy layer against LoopbackSoapService, an in-process SOAP endpoint that
 * answers each operation from a lambda and records the operations called, in order; the retry
 * tests use a null answer for the call that fails. ProxyTo wires a ClientServiceResilientProxy,
 * made without its constructor, to such an endpoint, and the facade tests register those proxies
 * in ClientService's static Unity container. The remaining classes check ClientServiceIO's cache
 * clearing in redirected AtlasFile folders and Register's Excel add-in registry key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using RalsaZo.Atlas.Client.Shared;
using RalsaZo.Atlas.Client.Shared.Proxy;
using RalsaZo.Atlas.Client.Shared.Registration;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Config;
using RalsaZo.Atlas.Common.Exceptions;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Contracts.Contract;
using RalsaZo.Atlas.Contracts.Proxy;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared.Contract;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared.Proxy;
using Xunit;

namespace RalsaZo.Atlas.Tests.P001_003
{
    public class ClientServiceResilientProxyTests
    {
        /// <summary>
        /// The proxy's constructor fetches its settings over a named pipe, which Mono's WCF lacks, so
        /// the client it wraps is handed in over basic HTTP instead.
        /// </summary>
        internal static ClientServiceResilientProxy ProxyTo(LoopbackSoapService service)
        {
            // GetUninitializedObject leaves every field at its default; only Proxy is filled in
            // below.
            var proxy = (ClientServiceResilientProxy)FormatterServices.GetUninitializedObject(typeof(ClientServiceResilientProxy));
            proxy.Proxy = new AtlasClientServiceClient(new BasicHttpBinding(), new EndpointAddress(service.Address));
            return proxy;
        }

        [Fact]
        public void CommunicationErrorIsRetriedOnce()
        {
            var dateCalls = 0;
            // Trace: the first GetSystemDate gets null (dateCalls goes from 0 to 1), the proxy
            // asks IsLoggedOn and gets "true", and the retried GetSystemDate gets the date.
            using (var service = new LoopbackSoapService(op => op == "IsLoggedOn" ? "true" : dateCalls++ == 0 ? null : "2020-05-17T00:00:00"))
            {
                Assert.Equal(new DateTime(2020, 5, 17), ProxyTo(service).GetSystemDate("AX"));
                // The recorded order shows one logon check and exactly one retry.
                Assert.Equal(new[] { "GetSystemDate", "IsLoggedOn", "GetSystemDate" }, service.Operations);
            }
        }

        [Fact]
        public void SessionBoundCallWithoutLiveSessionRaisesLoginRequired()
        {
            // IsLoggedOn answers "false", so after the failing GetSystemDate the proxy throws
            // instead of retrying, and only two operations are recorded.
            using (var service = new LoopbackSoapService(op => op == "IsLoggedOn" ? "false" : null))
            {
                Assert.Throws<LoginRequiredException>(() => ProxyTo(service).GetSystemDate("AX"));
                Assert.Equal(new[] { "GetSystemDate", "IsLoggedOn" }, service.Operations);
            }
        }
    }

    /// <summary>
    /// ClientService keeps its proxy in a static field, so the tests that go through it share one
    /// class (run one after another) and each ends with the cached proxy dropped.
    /// </summary>
    public class ClientServiceFacadeTests
    {
        [Fact]
        public void ClientServiceResolvesItsProxiesFromTheContainer()
        {
            // The lambda captures this variable, so setting it later makes every operation answer
            // "false".
            var loggedOn = "true";
            using (var service = new LoopbackSoapService(op => loggedOn))
            {
                var client = ClientServiceResilientProxyTests.ProxyTo(service);
                ClientService.Container.RegisterInstance<IAtlasClientService>(client);
                // Assert.Same shows that Client returns the registered instance itself.
                Assert.Same(client, ClientService.Client());

                Assert.Equal(typeof(ManagementResilientProxy), ClientService.Container.Registrations
                    .Single(r => r.RegisteredType == typeof(IManagementService)).MappedToType);
                // Mono's NetTcpBinding has no ReliableSession to set, so the management proxy is a
                // double here, built by the container from the same overrides
                ClientService.Container.RegisterType<IManagementService, ManagementProxyDouble>();
                // The finally block restores the real mapping even when the assertion fails,
                // because the container is shared by other tests.
                try
                {
                    var config = new ApplicationConfig { ManagementServiceServer = "mgmt-host", ManagementServicePort = 8123 };
                    var clientConfig = new ClientConfig();
                    clientConfig.ServiceLogonDetails.UserName = @"CORP\anna";
                    Assert.Equal(@"CORP\anna@mgmt-host:8123", ClientService.GetUserGroups(config, clientConfig).Single().Name);
                }
                finally
                {
                    ClientService.Container.RegisterType<IManagementService, ManagementResilientProxy>();
                }

                // once the service reports no logon, the cached proxy is dropped
                loggedOn = "false";
                // The cached proxy now sees IsLoggedOn answer "false", so Client throws rather
                // than handing it out.
                Assert.Throws<LoginRequiredException>(() => ClientService.Client());
            }
        }

        [Fact]
        public void LabelResourceGivesTheLabelOrElseTheKey()
        {
            var loggedOn = "true";
            // Every operation other than GetLabelByLanguage answers with loggedOn, so IsLoggedOn
            // follows the variable.
            using (var service = new LoopbackSoapService(op => op == "GetLabelByLanguage" ? "Customer account" : loggedOn))
            {
                ClientService.Container.RegisterInstance<IAtlasClientService>(ClientServiceResilientProxyTests.ProxyTo(service));
                Assert.Equal("Customer account", LabelResource.GetLabel("@SYS1996"));

                loggedOn = "false";
                // With no live logon, GetLabel falls back to the key instead of throwing.
                Assert.Equal("@SYS1996", LabelResource.GetLabel("@SYS1996"));
            }
        }
    }

    /// <summary>
    /// Answers the management-service calls of the tests from memory; its constructor takes the
    /// parameters the callers' overrides name.
    /// </summary>
    public class ManagementProxyDouble : ManagementResilientProxy
    {
        private readonly string _caller;

        public ManagementProxyDouble(IManagementEvents proxyReference, string licensingServerName, string licensingServerPort,
            string licensingServerSpnIdentity, string domain, string userName, string password, ChannelSecurityMode securityMode, string certSubjectName)
        {
            // Keeps only four of the arguments; for example, domain CORP, user anna, server
            // mgmt-host and port 8123 give CORP\anna@mgmt-host:8123.
            _caller = $@"{domain}\{userName}@{licensingServerName}:{licensingServerPort}";
        }

        /// <summary>
        /// A single group named after the caller lets a test read back which constructor arguments
        /// the container passed.
        /// </summary>
        public override List<UserGroup> GetUserGroups() => new List<UserGroup> { new UserGroup { Name = _caller } };
    }

    [Collection("AtlasFile")]
    public class ClientServiceIOTests : AtlasFileTest
    {
        [Fact]
        public void ClearCacheDeletesTheCacheFilesOnly()
        {
            // The base class points AppData into _root, so this Cache folder belongs to this test
            // alone.
            var cache = Path.Combine(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.AppData), "Cache");
            Directory.CreateDirectory(cache);
            foreach (var name in new[] { "a.cache", "b.cache", "keep.txt" })
                File.WriteAllText(Path.Combine(cache, name), "x");

            ClientServiceIO.ClearCache();

            // GetFiles returns full paths, so the expected value is the full path of the one file
            // left.
            Assert.Equal(new[] { Path.Combine(cache, "keep.txt") }, Directory.GetFiles(cache));
        }
    }

    public class RegisterTests
    {
        private const string AddInKey = @"Software\Microsoft\Office\Excel\AddIns\RalsaZo.Atlas\";

        [Fact]
        public void AddInRegistrationWritesAndRemovesItsRegistryKey()
        {
            // the manifest the add-in registration points at, at the path the code builds
            var vsto = ClientServiceIO.GetClientInstallationFolder() + @"\AddIns\Excel\RalsaZo.Atlas.AddIn.Excel.vsto";
            // Only the folder is created with this platform's separator; vsto keeps its
            // backslashes because the registry value is compared against that form.
            Directory.CreateDirectory(Path.GetDirectoryName(vsto.Replace('\\', Path.DirectorySeparatorChar)));
            File.WriteAllText(vsto, "");
            try
            {
                Register.AddInsAndAutomation(true, new ClientConfig());
                using (var key = Registry.CurrentUser.OpenSubKey(AddInKey))
                {
                    // The Manifest value is the manifest path followed by "|vstolocal".
                    Assert.Equal(vsto + "|vstolocal", key.GetValue("Manifest"));
                    // Convert.ToInt32 accepts the value whatever numeric or string type it was
                    // stored as.
                    Assert.Equal(3, Convert.ToInt32(key.GetValue("LOADBEHAVIOR")));
                }

                Register.AddInsAndAutomation(false);
                // OpenSubKey gives null for a missing key, so this shows the key was removed.
                Assert.Null(Registry.CurrentUser.OpenSubKey(AddInKey));
            }
            finally
            {
                // Runs even when an assertion fails, so the manifest file is not left behind.
                File.Delete(vsto);
            }
        }
    }
}
