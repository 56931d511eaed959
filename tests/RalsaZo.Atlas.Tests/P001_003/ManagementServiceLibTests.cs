/*
 * Checks the comparers that tell users, groups and services apart, and the flags that
 * LicensePoolLicense derives from a License. The comparer checks go through Distinct, which keeps
 * the first item of each equal group in input order, so the expected lists show which item
 * survives. ServerUtilTests points ServerUtil at the sc.exe beside the test assembly through two
 * environment variables and checks which services it reports as stopped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalsaZo.Atlas.Common.LicensingUtilities;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.ServiceType;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared.Comparer;
using Xunit;
using User = RalsaZo.Atlas.ManagementServiceLibrary.Shared.User;

namespace RalsaZo.Atlas.Tests.P001_003
{
    public class ManagementServiceLibTests
    {
        [Fact]
        public void ComparersMatchUsersByNameAndGroupsAndServicesById()
        {
            var users = new[] { new User { UserName = "Anna", DomainName = "corp" }, new User { UserName = "ANNA", DomainName = "CORP" }, new User { UserName = "anna" } };
            // Names and domains compare without regard to case, so the first two are one user and
            // Distinct keeps Anna@corp; the third has no domain and stays separate.
            Assert.Equal(new[] { "Anna@corp", "anna" }, users.Distinct(new UserComparer()).Select(u => u.ToString()));

            var groupId = Guid.NewGuid();
            var groups = new[] { new UserGroup(groupId) { Name = "a" }, new UserGroup(groupId) { Name = "b" }, new UserGroup() };
            // Groups match by Id alone, so the first two are one group despite their different
            // names.
            Assert.Equal(2, groups.Distinct(new UserGroupComparer()).Count());

            var serviceId = Guid.NewGuid();
            var services = new Service[] { new ODataService { Id = serviceId }, new ODataService { Id = serviceId } };
            Assert.Single(services.Distinct(new ServiceComparer()));
            // This comparer does not treat two nulls as equal.
            Assert.False(new ServiceComparer().Equals(null, null));
        }

        [Fact]
        public void LicensePoolLicenseTellsServerAndProductionLicences()
        {
            var odata = new LicensePoolLicense(new License { LicenseCapabilities = LicenseCapabilities.OData, LicenseType = LicType.Customer });
            // An OData capability counts as a server licence, and the Customer type counts as
            // production.
            Assert.True(odata.Server);
            Assert.True(odata.IsProductionLiense);
            Assert.Equal("OData", odata.LicenseType);

            var designer = new LicensePoolLicense(new License { LicenseCapabilities = LicenseCapabilities.Designer, LicenseType = LicType.PaaSExemption, ConcurrentUserLimit = 5 });
            // A Designer capability is not a server licence and the PaaSExemption type is not
            // production; with a user limit of 5 set, Concurrent holds.
            Assert.False(designer.Server);
            Assert.False(designer.IsProductionLiense);
            Assert.True(designer.Designer && designer.Concurrent);
            // A Mobile-only licence has no LicenseType text.
            Assert.Null(new LicensePoolLicense(new License { LicenseCapabilities = LicenseCapabilities.Mobile }).LicenseType);
        }
    }

    /// <summary>
    /// Tests in the AtlasFile collection run one at a time, which matters because these tests set
    /// process-wide environment variables.
    /// </summary>
    [Collection("AtlasFile")]
    public class ServerUtilTests
    {
        [Fact]
        public void StopServiceListAsksTheServiceManagerForEachService()
        {
            var folder = Path.Combine(Path.GetTempPath(), "scm-" + Guid.NewGuid().ToString("N"));
            var sc = Path.Combine(Path.GetDirectoryName(typeof(ServerUtilTests).Assembly.Location), "sc.exe");
            Environment.SetEnvironmentVariable("ATLAS_SERVICE_CONTROL", sc);
            Environment.SetEnvironmentVariable("ATLAS_SERVICE_CONTROL_STORE", Path.Combine(folder, "services.txt"));
            try
            {
                // the stand-in records services as sc.exe's create and start leave them
                foreach (var command in new[] { "create Running binPath= a.exe", "create Stopped binPath= b.exe", "start Running" })
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(sc, command) { UseShellExecute = false }).WaitForExit();
                var server = new Server { ServerName = Environment.MachineName };
                server.Services = new List<Service> { new ODataService { Name = "Running", Server = server }, new ODataService { Name = "Stopped", Server = server } };

                // Stopped was created but never started, so it is the only service the list
                // reports.
                var stopped = ServerUtil.GetStopServiceList(new List<Server> { server });

                Assert.Equal(new[] { "Stopped" }, stopped.Select(s => s.Name));
            }
            finally
            {
                // The variables are cleared in finally so that later tests do not reach the same
                // sc.exe and store.
                Environment.SetEnvironmentVariable("ATLAS_SERVICE_CONTROL", null);
                Environment.SetEnvironmentVariable("ATLAS_SERVICE_CONTROL_STORE", null);
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
