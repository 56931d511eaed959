using System;
using System.ServiceModel;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.LicensingUtilities;
using RalsaZo.Atlas.Tests.P001_003;
using Xunit;

namespace RalsaZo.Atlas.Tests.Licensing
{
    /// <summary>
    /// Licence jobs of LicUtil run to the licensing server's answer: the stand-in in stubs/ always
    /// refuses, and ATLAS_LICENSING_SERVER points the client at it on this machine.
    /// </summary>
    [Collection("AtlasFile")]
    public class LicensingServerTests : AtlasFileTest
    {
        /// <summary>
        /// Kept apart from its host so that the tests can read Calls.
        /// </summary>
        private readonly LicensingServerStandIn.LicensingServer _server = new LicensingServerStandIn.LicensingServer();
        private readonly ServiceHost _host;

        public LicensingServerTests()
        {
            var address = "http://127.0.0.1:" + LoopbackSoapService.FreePort() + "/";
            _host = _server.Start(new Uri(address));
            Environment.SetEnvironmentVariable("ATLAS_LICENSING_SERVER", address);
        }

        public override void Dispose()
        {
            _host.Close();
            Environment.SetEnvironmentVariable("ATLAS_LICENSING_SERVER", null);
            base.Dispose();
        }

        [Fact]
        public void ActivateLicense_WithMadeUpKey_IsRefusedByTheServerAndNothingIsSaved()
        {
            var details = new License { LicenseKey = "MADE-UP-KEY", HardwareId = "hw", FirstName = "A", LastName = "B", Email = "a@b.example" };

            var result = LicUtil.ActivateLicense(details, "user", null, "user", null, "", AtlasFile.AtlasIOLocation.AppData,
                false, true, "", "OData");

            Assert.Equal("Incorrect activation key", result.ErrorMsg);
            Assert.Null(result.LicenseDoc);
            // Exactly one request reached the server for the refused key.
            Assert.Equal(1, _server.Calls);
            // AppData is redirected under _root, so this looks only at this test's folder for a
            // file named after the user with the default extension.
            Assert.False(AtlasFile.FileExists("user" + LicUtil.DEFAULT_LICENSE_FILE_EXTENSION));
        }

        [Fact]
        public void ActivateLicense_WithoutKey_IsRefusedBeforeTheServerIsAsked()
        {
            var result = LicUtil.ActivateLicense(new License(), "user", null, "user", null, "", AtlasFile.AtlasIOLocation.AppData,
                false, true, "", "OData");

            Assert.StartsWith("A license key is required", result.ErrorMsg);
            // Calls staying 0 shows that the empty licence was stopped before any request.
            Assert.Equal(0, _server.Calls);
        }

        [Fact]
        public void GetRelatedLicenses_WithoutAnActivatedManagementService_IsRefused()
        {
            // Assert.Throws wants exactly Exception, so a subclass thrown here would fail the
            // test.
            var ex = Assert.Throws<Exception>(() => LicUtil.GetRelatedLicenses(null, "user", null, "", false, true));

            Assert.Equal("Please activate your Management service.", ex.Message);
        }
    }
}
