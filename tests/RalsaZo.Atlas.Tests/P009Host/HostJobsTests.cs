/*
 * Runs the add-in's user jobs end to end through AddInHost, driving the AtlasController that its
 * Start returns. The host supplies the workbook with named ranges and cells, the ribbon, the view
 * and the saved queries. Each test gets a new host and controller over _root from AtlasFileTest,
 * and Dispose shuts the controller down before the base class cleans up. Results are read back
 * from the workbook, mostly as rows of a named range through Row.
 */
using System.Linq;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Controls.MVM;
using Xunit;
using Host = AddInHost.AddInHost;

namespace RalsaZo.Atlas.Tests.P009Host
{
    /// <summary>
    /// The add-in's jobs through the host example (in-memory workbook, client-service stand-in over
    /// its demo data) and the real AtlasController. Each test works in its own folder, which the
    /// host also makes APPDATA for the add-in's settings.
    /// </summary>
    [Collection("AtlasFile")]
    public class HostJobsTests : AtlasFileTest
    {
        private readonly Host _host;
        private readonly AtlasController _controller;

        public HostJobsTests()
        {
            // The host is built over the test's own folder, and Start returns the controller every
            // test drives.
            _host = new Host(_root);
            _controller = _host.Start();
        }

        public override void Dispose()
        {
            // The controller is shut down before the base class's cleanup runs.
            _controller.Shutdown();
            base.Dispose();
        }

        /// <summary>
        /// Reads one row of a named range as cell texts, from the range's top-left corner across
        /// its column count. Row 0 is the header, so Row("Customers", 1) gives the first data row.
        /// </summary>
        private string[] Row(string name, int row) => Enumerable.Range(0, _host.Book.Names[name].Cols).Select(c => _host.Book[_host.Book.Names[name].TopLeft.Offset(row, c)]).ToArray();

        [Fact]
        public void Start_EnablesWithServerLabelsUnlicensedAndTheSampleWorkspace()
        {
            // The add-in reports Initialized, then Enabled. Without a designer licence, uploads
            // are unlicensed and the New button is hidden.
            Assert.Equal(new[] { "Initialized", "Enabled" }, _host.AddIn.Lifecycle);
            Assert.True(_controller.IsEnabled);
            Assert.Equal("Workspace:", AtlasLabel.Instance.WorkspaceLabel);
            Assert.False(_controller.LicenseCapabilities.IsDesigner);
            Assert.False(_controller.State.IsUploadLicensed);
            Assert.False(_host.Ribbon.New.IsVisible);
            Assert.Equal("Local", _controller.CurrentWorkspace.Title);
            Assert.Empty(_host.View.Errors);
        }

        [Fact]
        public void ValidateConnectionsButton_ShowsTheDocumentsDataSourcesWithTheUnknownOneInError()
        {
            _host.Open("Legacy customers");
            _host.InsertQuery(_host.SnippetQuery("Wholesale customers"), "Inputs!A1");

            // Validation lists each data source the document uses with its status. Legacy is
            // reported as error in that list, not as a view error.
            _host.Ribbon.ValidateConnections.Invoke();

            Assert.Equal(new[] { "Legacy: error", "Demo: ok" }, _host.View.VerifiedConnections);
            Assert.Empty(_host.View.Errors);
        }

        [Fact]
        public void InsertField_NamesTheSelectedCellWithAUniqueName()
        {
            _host.Book.Active = AddInHost.Cell.Parse("B2", "Sheet1");
            // Inserting the same field name twice leaves Account on the first cell. The second
            // cell gets a different name that also begins with Account.
            _controller.InsertField("Account");
            _host.Book.Active = AddInHost.Cell.Parse("B3", "Sheet1");
            _controller.InsertField("Account");

            Assert.Equal("Sheet1!B2", _host.Book.Names["Account"].TopLeft.ToString());
            Assert.Equal("Sheet1!B3", _host.Book.Names.Single(n => n.Key != "Account" && n.Key.StartsWith("Account")).Value.TopLeft.ToString());
        }

        [Fact]
        public void InsertQuery_WritesTheFilteredRowsIntoTheSheetAndSavesTheQuery()
        {
            var result = _host.InsertQuery(_host.SnippetQuery("Wholesale customers"), "A1");

            // Three rows in all: the header plus the two customers kept, C002 and C003, with the
            // credit limit written as formatted text.
            Assert.False(result.HasErrors, result.GetError());
            Assert.Equal(new[] { "Customer account", "Name", "Credit limit" }, Row("Customers", 0));
            Assert.Equal(new[] { "C002", "Birch Tools", "25,000.00" }, Row("Customers", 1));
            Assert.Equal(new[] { "C003", "Cedar Foods", "18,000.00" }, Row("Customers", 2));
            Assert.Equal(3, _host.Book.Names["Customers"].Rows);
            Assert.NotNull(_host.Book.Queries.GetQuery("Customers"));
        }

        [Fact]
        public void OpeningAWorkbook_RefreshesItsRefreshOnOpenQueriesWithTheirReferencesResolved()
        {
            // Opening refreshes the workbook's queries, so CustomerSales holds its header and the
            // two sales lines shown.
            _host.Open("Sales review", "Account=C002");

            Assert.Empty(_host.View.Errors);
            Assert.Equal(new[] { "S101", "SAW", "4", "320.00" }, Row("CustomerSales", 1));
            Assert.Equal(new[] { "S102", "PEN", "200", "450.00" }, Row("CustomerSales", 2));
            Assert.Equal(3, _host.Book.Names["CustomerSales"].Rows);
            Assert.Equal(3, _host.Book.Names["Customers"].Rows);
        }

        [Fact]
        public void RenameControl_RenamesTheFieldAndRewritesTheQueryReferencingIt()
        {
            _host.Book.Active = AddInHost.Cell.Parse("B1", "Sheet1");
            _controller.InsertField("Account");
            _host.Book["B1"] = "C001";
            _host.InsertQuery(_host.SnippetQuery("Sales review"), "A3");

            // The rename moves the cell's name and rewrites the query's range field, so the field
            // now refers to =Customer.
            Assert.True(_controller.RenameControl("Account", "Customer"));

            Assert.Equal("Sheet1!B1", _host.Book.Names["Customer"].TopLeft.ToString());
            Assert.False(_host.Book.Names.ContainsKey("Account"));
            Assert.Equal("=Customer", _host.Book.Queries.GetQuery("CustomerSales").GetServerQueries().SelectMany(s => s.GetRangeFields()).Single().GetRefersTo());
        }

        [Fact]
        public void DeleteControl_RemovesTheReportCellsAndItsSavedQuery()
        {
            _host.InsertQuery(_host.SnippetQuery("Wholesale customers"), "A1");

            // Deleting removes the named range, its cells and the saved query together. A null
            // read at A1 means the cell is empty.
            Assert.True(_controller.DeleteControl("Customers"));

            Assert.False(_host.Book.Names.ContainsKey("Customers"));
            Assert.Null(_host.Book["A1"]);
            Assert.Empty(_host.Book.Queries.GetSavedQueries());
        }

        [Fact]
        public void DroppingASnippet_InsertsItsQueryAtTheDropCell()
        {
            // The drop cell becomes the top-left corner of the inserted range.
            _host.DropSnippet(_host.LoadSnippet("Wholesale customers"), "C4");

            Assert.Equal("Sheet1!C4", _host.Book.Names["Customers"].TopLeft.ToString());
            Assert.Equal(new[] { "C002", "Birch Tools", "25,000.00" }, Row("Customers", 1));
            Assert.NotNull(_host.Book.Queries.GetQuery("Customers"));
        }
    }
}
