using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.LicensingUtilities;
using Xunit;

namespace RalsaZo.Atlas.Tests.Licensing
{
    /// <summary>
    /// Licence jobs of LicUtil run to the licensing server's answer: the stand-in in stubs/ always
    /// refuses, and ATLAS_LICENSING_SERVER points the client at it on this machine.
    /// </summary>
    [Collection("AtlasFile")]
    public class LicensingServerTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "lic-" + Guid.NewGuid().ToString("N"));
        private readonly LicensingServerStandIn.LicensingServer _server = new LicensingServerStandIn.LicensingServer();
        private readonly ServiceHost _host;

        public LicensingServerTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var address = "http://127.0.0.1:" + port + "/";
            _host = _server.Start(new Uri(address));
            Environment.SetEnvironmentVariable("ATLAS_LICENSING_SERVER", address);
            Environment.SetEnvironmentVariable("APPDATA", Path.Combine(_root, "appdata"));
            Environment.SetEnvironmentVariable("ProgramData", Path.Combine(_root, "common"));
        }

        public void Dispose()
        {
            _host.Close();
            Environment.SetEnvironmentVariable("ATLAS_LICENSING_SERVER", null);
            Environment.SetEnvironmentVariable("APPDATA", null);
            Environment.SetEnvironmentVariable("ProgramData", null);
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        [Fact]
        public void ActivateLicense_WithMadeUpKey_IsRefusedByTheServerAndNothingIsSaved()
        {
            var details = new License { LicenseKey = "MADE-UP-KEY", HardwareId = "hw", FirstName = "A", LastName = "B", Email = "a@b.example" };

            var result = LicUtil.ActivateLicense(details, "user", null, "user", null, "", AtlasFile.AtlasIOLocation.AppData,
                false, true, "", "OData");

            Assert.Equal("Incorrect activation key", result.ErrorMsg);
            Assert.Null(result.LicenseDoc);
            Assert.Equal(1, _server.Calls);
            Assert.False(AtlasFile.FileExists("user" + LicUtil.DEFAULT_LICENSE_FILE_EXTENSION));
        }

        [Fact]
        public void ActivateLicense_WithoutKey_IsRefusedBeforeTheServerIsAsked()
        {
            var result = LicUtil.ActivateLicense(new License(), "user", null, "user", null, "", AtlasFile.AtlasIOLocation.AppData,
                false, true, "", "OData");

            Assert.StartsWith("A license key is required", result.ErrorMsg);
            Assert.Equal(0, _server.Calls);
        }

        [Fact]
        public void GetRelatedLicenses_WithoutAnActivatedManagementService_IsRefused()
        {
            var ex = Assert.Throws<Exception>(() => LicUtil.GetRelatedLicenses(null, "user", null, "", false, true));

            Assert.Equal("Please activate your Management service.", ex.Message);
        }
    }
}
