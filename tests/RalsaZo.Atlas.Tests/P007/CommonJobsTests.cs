/*
 * Exercises jobs of the base library against the temporary roots of AtlasFileTest. These jobs
 * build a cache entity from a union query, save and load the application and client configs, and
 * round-trip a service section of the setup ini. They also write a profile entry to the JSON log,
 * serialise a snippet of queries, map a date to a ledger period, and refuse licence files that
 * have no signature or a mismatched one. Most tests write something and read it back through a
 * fresh object, so what is checked comes from the file or text, not from the object that wrote it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Config;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.LicensingUtilities;
using RalsaZo.Atlas.Common.Logging;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.FilterGeneration;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.PCL.Serialization;
using RalsaZo.Atlas.Common.Query;
using RalsaZo.Atlas.Common.ServiceConfig;
using Xunit;

namespace RalsaZo.Atlas.Tests.P007
{
    /// <summary>
    /// One test per job of the base library (007), in a folder of their own (AtlasFileTest).
    /// </summary>
    [Collection("AtlasFile")]
    public class CommonJobsTests : AtlasFileTest
    {

        /// <summary>
        /// Builds a query on the Orders table of the Sales connection with two output fields, a
        /// plain string id and a summed real amount labelled Total. It hands both fields back
        /// through out parameters so that callers can build columns and indexes on them.
        /// </summary>
        internal static ServerQuery OrdersQuery(out FieldOutputField id, out FieldOutputField amount)
        {
            var serverQuery = new ServerQuery();
            ((IServerQuery)serverQuery).DataConnection = new DataConnection { Name = "Sales" };
            var ds = DataSource.Create(DataSourceType.Table, "Orders");
            serverQuery.AddDataSource(ds);
            id = FieldOutputField.Create("Order Id", Aggregation.None, false, "String", ds);
            amount = FieldOutputField.Create("Amount", Aggregation.Sum, false, "Real", "Total", ds);
            ds.OutputFields.Add(id.Key, id);
            ds.OutputFields.Add(amount.Key, amount);
            return serverQuery;
        }

        [Fact]
        public void CacheEntityBuilder_BuildsTableSchemaFromUnionQuery()
        {
            var serverQuery = OrdersQuery(out var id, out var amount);
            var union = new UnionQuery();
            union.AddMasterQuery(new MasterQuery(serverQuery));
            union.Columns.Add(FieldColumn.Create(serverQuery, id, 0));
            union.Columns.Add(FieldColumn.Create(serverQuery, amount, 1));
            // Amount is used twice, at column indexes 1 and 2, to show how a repeated field is
            // named.
            union.Columns.Add(FieldColumn.Create(serverQuery, amount, 2));
            var index = new QueryIndex("ByOrder");
            index.AddField(new CommonIndexField { FieldName = id.Name, Key = id.Key, ColumnIndex = 0 });
            // The index holds one field, the id at column 0.
            union.IndexList = new List<QueryIndex> { index };

            // The table mapping returns the table unchanged and the label callback prefixes the
            // field name, so its output is easy to spot.
            var entity = CacheEntityBuilder.BuildEntityFromQuery("OrdersCache", "Orders cache", union,
                (connection, table) => table, (connection, table, field) => "Label of " + field).CacheEntity;

            // The space is dropped from Order Id, and the second Amount column is prefixed with
            // its table to keep the names unique.
            Assert.Equal(new[] { "OrderId", "Amount", "Orders_Amount" }, entity.Fields.Keys.ToArray());
            Assert.Equal("Label of Order Id", entity.Fields["OrderId"].GetLabel());
            // Amount keeps the label it was created with, while Order Id, created without one,
            // gets the callback's text.
            Assert.Equal("Total", entity.Fields["Amount"].GetLabel());
            Assert.True(entity.Fields["OrderId"].GetUnique());
            Assert.False(entity.Fields["Amount"].GetUnique());
            Assert.Equal("Sales", entity.Attributes["Connection"]);
            // The index refers to the entity's field name, not the source's Order Id.
            Assert.Equal(new[] { "OrderId" }, entity.Indexes["ByOrder"]);
        }

        [Fact]
        public void ConfigFiles_AreWrittenAndReadBack()
        {
            var appConfig = new ApplicationConfig
            {
                ManagementServiceServer = "mgmt-host",
                ManagementServicePort = 7001,
                SecurityMode = ChannelSecurityMode.Certificate,
                Logging = new ApplicationConfig.Logging_ { Enabled = true, Level = "Debug", Path = "logs" }
            };
            appConfig.Save();
            var clientConfig = new ClientConfig { RememberUserName = true, RememberPassword = true, UserLanguage = "de-de" };
            clientConfig.ServiceLogonDetails.UserName = "alice";
            clientConfig.ServiceLogonDetails.Password = "s3cret-pw";
            foreach (var user in new[] { "bo", "cy" })
                clientConfig.ServiceLogonDetails.CloudStorageCredentialsDictionary[Guid.NewGuid()] = new LogonCredential { MachineUserName = user };
            clientConfig.Save();

            // The client config file sits under the appdata folder that AtlasFileTest places in
            // _root.
            string clientFile = Path.Combine(AtlasFile.GetPath(AtlasFile.AtlasIOLocation.AppData), "ClientConfig.xml");
            Assert.StartsWith(Path.Combine(_root, "appdata"), clientFile);
            // The password is kept out of the file as plain text, while the object in memory still
            // holds it.
            Assert.DoesNotContain("s3cret-pw", File.ReadAllText(clientFile));
            Assert.Equal("s3cret-pw", clientConfig.ServiceLogonDetails.Password);

            var appRead = ApplicationConfig.Load();
            // Description joins the server and the port with a colon.
            Assert.Equal("mgmt-host:7001", appRead.Description);
            Assert.Equal(ChannelSecurityMode.Certificate, appRead.SecurityMode);
            Assert.Equal("Debug", appRead.Logging.Level);
            var clientRead = ClientConfig.Load();
            Assert.Equal("alice", clientRead.ServiceLogonDetails.UserName);
            // Loading gives back the plain password.
            Assert.Equal("s3cret-pw", clientRead.ServiceLogonDetails.Password);
            Assert.Equal("de-de", clientRead.UserLanguage);
            // Both stored credentials survive, keyed by their Guids.
            Assert.Equal(2, clientRead.ServiceLogonDetails.CloudStorageCredentialsDictionary.Count);
        }

        [Fact]
        public void SetupIni_ServiceConfigsWrittenAndReadBack()
        {
            var ini = new AtlasSetupIni(Path.Combine(_root, "setup", "AtlasSetup.ini"));
            var written = new ServiceConfigOData(new Dictionary<string, string>
            {
                { "InstanceName", "Sales" }, { "ServicePort", "6310" }, { "SecurityMode", "Certificate" },
                { "Url", "https://erp.example/data" }, { "UploadBatchSize", "0" }
            }, DataPlatform.OData);
            written.IniWrite(ini, "Service1");

            var read = new ServiceConfigOData(new Dictionary<string, string>(), DataPlatform.OData);
            // A new AtlasSetupIni opens the same file, so the values come from disk and not from
            // the object that wrote them.
            read.IniRead(new AtlasSetupIni(ini.Filename), "Service1");

            // No Id was given, yet the Id read back equals the written object's Id, so the section
            // carries it.
            Assert.Equal(written.Id, read.Id);
            Assert.Equal("Sales", read.InstanceName);
            Assert.Equal("6310", read.ServicePort);
            Assert.Equal(ChannelSecurityMode.Certificate, read.SecurityMode);
            Assert.Equal("https://erp.example/data", read.Url);
            // A batch size of 0 comes back as UploadBatchSizeDefault.
            Assert.Equal(RalsaZo.Atlas.Common.PCL.ServiceType.ODataService.UploadBatchSizeDefault, read.UploadBatchSize);
        }

        [Fact]
        public void ProfileLogging_WritesProfileValuesToTheJsonLog()
        {
            string logs = Path.Combine(_root, "logs");
            // The config is saved before the logger is made, with Profile as the level and the log
            // folder under _root.
            new ApplicationConfig { Logging = new ApplicationConfig.Logging_ { Enabled = true, Level = "Profile", Path = logs } }.Save();

            var logger = new AtlasLogger("p007");
            Profile.Write(logger, new List<ProfileValue> { new ProfileValue(ProfileValue.ValueName.MethodName, "RunQuery") });
            // The backend is disposed before the file is read, so the test reads a finished log.
            logger.Backend.Dispose();

            // Single requires exactly one JSON file in the folder.
            string log = File.ReadAllText(Directory.GetFiles(logs, "*.json").Single());
            Assert.Contains("\"EventType\":\"Profiling\"", log);
            // The profile value appears with escaped quotes, so it is stored as JSON text inside a
            // string field of the entry.
            Assert.Contains("\\\"value\\\":\\\"RunQuery\\\"", log);
            Assert.Contains("\"AssemblyName\":", log);
        }

        [Fact]
        public void Snippet_OfDocumentQueries_IsSerialisedAndReadBack()
        {
            // A ClientQuery is only ever made by reading it, as from a document's custom XML.
            var clientQuery = AtlasSerializer.Xml.ReadObject<ClientQuery>(
                "<ClientQuery xmlns=\"http://www.uploader.example/JetUploader10\"><ContentControlTitle>Sales report</ContentControlTitle><Title>Sales</Title></ClientQuery>");
            // The template is set after reading so that the round trip below shows a template
            // survives serialisation.
            clientQuery.FilterGenerationTemplate = new FilterGenerationTemplate();
            var snippet = AtlasSnippet.Create(clientQuery, new UploadQuery { Title = "Journal upload" });

            string xml = AtlasSerializer.Xml.WriteObject(snippet);
            var read = AtlasSerializer.Xml.ReadObject<AtlasSnippet>(xml);

            // Writing stamps the snippet with the current FullVersionWithConfig.
            Assert.Equal(AtlasVersion.Current.FullVersionWithConfig, read.Version);
            // Queries keep their order and their concrete types, with the client query first and
            // the upload query second.
            var readClient = Assert.IsType<ClientQuery>(read.Queries[0]);
            Assert.Equal("Sales", readClient.Title);
            Assert.Equal("Sales report", readClient.ContentControlTitle);
            Assert.NotNull(readClient.FilterGenerationTemplate);
            Assert.Equal("Journal upload", Assert.IsType<UploadQuery>(read.Queries[1]).Title);
        }

        [Fact]
        public void PeriodResult_FromLedgerQueryResult_MapsDateToItsPeriod()
        {
            var ledger = PeriodResult.CreateLedgerQuery("AX", DataPlatform.Ax7).ServerQueries[0];
            // These are the column keys for Ax7, passed below in the same order as each row's
            // values.
            var start = AxConstants.AxLedgerPeriod.PeriodStartKey(DataPlatform.Ax7);
            var end = AxConstants.AxLedgerPeriod.PeriodEndKey(DataPlatform.Ax7);
            var text = AxConstants.AxLedgerPeriod.CommentariesKey(DataPlatform.Ax7);
            var rows = new List<IList<object>>
            {
                new List<object> { new DateTime(2024, 1, 1), new DateTime(2024, 1, 31), "P01" },
                new List<object> { new DateTime(2024, 2, 1), new DateTime(2024, 2, 29), "P02" },
                new List<object> { new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), "P03" }
            };
            var periods = new PeriodResult(QueryResult.CreateServerResult(ledger, new[] { start, end, text }, rows), DataPlatform.Ax7);

            // A time of day inside the second row's range maps to P02 and to that row's start
            // date.
            var period = periods.GetPeriod(new DateTime(2024, 2, 15, 13, 0, 0));
            Assert.Equal("P02", period.PeriodLabel);
            Assert.Equal(new DateTime(2024, 2, 1), period.StartDate);
            // A date after the last period's end finds no period.
            Assert.Null(periods.GetPeriod(new DateTime(2024, 4, 2)));
        }

        [Fact]
        public void ValidateLicense_RefusesUnsignedAndAlteredLicenceFiles()
        {
            var licence = new XmlDocument();
            // Expiry is set to DateTime.MaxValue ticks, so expiry cannot be the reason the file is
            // refused.
            licence.LoadXml("<License><HardwareId>HW-1</HardwareId><LicenseKey>KEY</LicenseKey><LicenseType>Customer</LicenseType>" +
                            "<ExpiryDate>" + DateTime.MaxValue.Ticks + "</ExpiryDate><MachineUserName>alice</MachineUserName></License>");
            var details = new License { HardwareId = "HW-1" };

            LicUtil.SaveLicenseFile(licence, "alice", AtlasFile.AtlasIOLocation.AppData);
            // With no signature at all, validation fails with CORRUPTED_LICENSE_MSG.
            var unsigned = LicUtil.ValidateLicense(details, "alice", "", null, null, null, AtlasFile.AtlasIOLocation.AppData, false, false, "");
            Assert.Equal(LicUtil.CORRUPTED_LICENSE_MSG, unsigned.ErrorMsg);

            // A signature block whose digest and value do not match the (altered) content.
            var signature = new XmlDocument();
            signature.LoadXml("<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><SignedInfo>" +
                "<CanonicalizationMethod Algorithm=\"http://www.w3.org/TR/2001/REC-xml-c14n-20010315\" />" +
                "<SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\" /><Reference URI=\"\"><Transforms>" +
                "<Transform Algorithm=\"http://www.w3.org/2000/09/xmldsig#enveloped-signature\" /></Transforms>" +
                "<DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\" /><DigestValue>" + Convert.ToBase64String(new byte[20]) +
                "</DigestValue></Reference></SignedInfo><SignatureValue>" + Convert.ToBase64String(new byte[128]) + "</SignatureValue></Signature>");
            // ImportNode copies the signature into the licence document, which AppendChild
            // requires because the node came from another document.
            licence.DocumentElement.AppendChild(licence.ImportNode(signature.DocumentElement, true));
            // The licence type is changed after the signature is in place, so the content and the
            // signature disagree.
            licence.GetElementsByTagName("LicenseType")[0].InnerText = "Development";
            LicUtil.SaveLicenseFile(licence, "alice", AtlasFile.AtlasIOLocation.AppData);
            // The altered file is refused with the same message as the unsigned one.
            var altered = LicUtil.ValidateLicense(details, "alice", "", null, null, null, AtlasFile.AtlasIOLocation.AppData, false, false, "");
            Assert.Equal(LicUtil.CORRUPTED_LICENSE_MSG, altered.ErrorMsg);
        }
    }
}
