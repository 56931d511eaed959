/*
 * Exercises the jobs of the add-in's client library, one test per job: formula evaluation and
 * typing, parsing and rewriting Excel cell formulas, saving and loading workspaces and settings,
 * ordering queries by their references, converting date filters between cultures, consolidating
 * and splitting uploads, running batches, and replacing data connections. Shared builders make the
 * queries. Query gives a one-table report that may refer to another query, and OrdersUpload gives
 * an upload template on Orders whose columns either read a named control or hold a constant.
 * Values and Rows read a query result back as plain values or as pipe-joined text, and three
 * private host classes stand in for the workbook, the batch executor and the save manager.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Config;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.PCL.Serialization;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.CommonClient.AddIn.BatchOperations;
using RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution;
using RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution.StatementRunners;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.CommonClient.AddIn.Excel.Parser;
using RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections;
using RalsaZo.Atlas.CommonClient.AddIn.Upload;
using RalsaZo.Atlas.CommonClient.AddIn.Upload.UploadSplitter;
using RalsaZo.Atlas.CommonClient.Compiler;
using RalsaZo.Atlas.CommonClient.Compiler.Visitors;
using RalsaZo.Atlas.Contracts.Contract;
using RalsaZo.Atlas.Tests.P009;
using Xunit;

namespace RalsaZo.Atlas.Tests.P008
{
    /// <summary>
    /// One test per job of the add-in's client library (008). Hosts (the workbook, the client
    /// service) are small test doubles handed in through the interfaces the code names.
    /// </summary>
    [Collection("AtlasFile")]
    public class CommonClientJobsTests : AtlasFileTest
    {

        /// <summary>
        /// The format string mixes literal text with @[Cn] for a column's label, %[Cn] for its
        /// value and %(expr){fmt} for a computed value. Here 12.5 * 2 = 25 prints as 25.00,
        /// followed by the day and year of 5 March 2021.
        /// </summary>
        [Fact]
        public void CalculatedColumnFormulas_GiveValueFormatAndType()
        {
            var labels = new[] { "Customer", "Amount", "Day" };
            var values = new object[] { "Contoso", 12.5m, new DateTime(2021, 3, 5) };
            var types = new[] { "String", "Real", "Date" };
            var evaluator = new ValueEvaluator { IsTreatDateAsUtc = false };

            Assert.Equal("Customer: Contoso, 25.00 on 5 (2021)",
                evaluator.EvaluateFormat("'@[C0]: %[C0], %([C1]*2){0.00} on %(day([C2])) (%(year([C2])))'", labels, values, types));
            Assert.Equal("BIG", evaluator.EvaluateFormat("if([C1] > 10, upper(\"big\"), \"small\")", labels, values, types));
            // The expected -7.5 equals -12.5 + (10 % 3) * 5 = -12.5 + 5. So [C1] still resolves to
            // the 12.5 handed to the calls above, and 10 % 3 is taken before multiplying by 5.
            Assert.Equal(-7.5m, evaluator.EvaluateValue("-[C1] + 10 % 3 * 5"));

            // Type evaluation needs only the column types, not values: date(...) gives Date and a
            // logical and(...) gives BOOL.
            var typeVisitor = new EvaluateTypeVisitor { ColumnTypes = types.ToList() };
            Assert.Equal("Date", typeVisitor.VisitNode(new AtlasFormulaParser().Parse("date(2020, 1, [C1])")));
            Assert.Equal("BOOL", typeVisitor.VisitNode(new AtlasFormulaParser().Parse("and([C1] >= 1, len(trim([C0])) != 0)")));

            var ex = Assert.Throws<FormatException>(() => evaluator.EvaluateFormat("[C1] * ", labels, values, types));
            // "[C1] * " is seven characters long, so position 8 is the first position past its
            // end, counting from one.
            Assert.Equal("Error at position 8: unexpected end of formula", ex.Message);
        }

        [Fact]
        public void ExcelCellFormulas_AreFoundParsedAndRegenerated()
        {
            // IFERROR's second argument, 42.5, is the cached result that ReplaceResult later
            // rewrites; name, metadata and arguments sit inside CONCATENATE.
            string native = ExcelFormulaParser.GenerateNativeFormula("AtlasXL", "meta1", "\"Sales\",B2:B4", 42.5);
            Assert.Equal("IFERROR(NOT(CONCATENATE(\"AtlasXL\",\"meta1\",\"Sales\",B2:B4)),42.5)", native);
            // The formula holds a UDF call nested inside SUM, with a doubled quote in a string and
            // a non-literal third argument, followed by the native formula.
            string formula = "=SUM(A1, AtlasXLLookup(\"Orders|Lines\", \"say \"\"hi\"\"\", C1 & \"x\")) + " + native;

            var results = new ExcelFormulaParser().ParseFormulaInOrder(formula).ToList();

            Assert.Equal(2, results.Count);
            var udf = results[0].Formula;
            Assert.Equal("AtlasXLLookup", udf.FunctionName);
            Assert.True(udf.IsSingleCell);
            // String literals come back unquoted with doubled quotes reduced to one, while a
            // non-literal argument comes back as its source text prefixed with =.
            Assert.Equal(new[] { "Orders|Lines", "say \"hi\"", "=C1 & \"x\"" }, udf.ExtractArguments());
            // The first argument's pipe-separated text gives the connection list.
            Assert.Equal(new[] { "Orders", "Lines" }, udf.GetSingleCellConnections());
            // Ranges are offsets into the original formula text, so GetText needs that same
            // string.
            Assert.Equal("C1 & \"x\"", udf.Arguments[2].Range.GetText(formula));
            Assert.Equal("AtlasXLLookup(\"Orders|Lines\", \"say \"\"hi\"\"\", C1 & \"x\")", udf.FormulaRange.GetText(formula));

            var parsedNative = Assert.IsType<NativeFormulaParseResult>(results[1]);
            Assert.Equal("AtlasXL", parsedNative.Formula.FunctionName);
            Assert.Equal("meta1", parsedNative.Metadata);
            Assert.Equal(new[] { "Sales", "=B2:B4" }, parsedNative.Formula.ExtractArguments());

            // The cached result is replaced in place and the formula still parses the same way.
            string updated = parsedNative.ReplaceResult(formula, ExcelFormulaParser.FormatNativeFormulaResult("done"));
            Assert.EndsWith(",\"done\")", updated);
            // ParseNativeFormula finds the rewritten call again with the same metadata and
            // arguments.
            var again = new ExcelFormulaParser().ParseNativeFormula(updated).Single();
            Assert.Equal("meta1", again.Metadata);
            Assert.Equal(new[] { "Sales", "=B2:B4" }, again.Formula.ExtractArguments());
        }

        [Fact]
        public void AtlasIO_SavesAndLoadsWorkspacesSnippetsSettingsAndSuggestionLists()
        {
            // Saved queries go under the test's own root folder, which the fake service's client
            // configuration supplies to AtlasIO at Initialize.
            var config = new ClientConfig { PrivateSavedQueriesPath = Path.Combine(_root, "saved") };
            IAtlasIO io = new AtlasIO();
            var client = new ControllerRulesTests.Fake<IAtlasClientService>();
            client.On[nameof(IAtlasClientService.GetClientConfig)] = a => config;
            io.Initialize(client.Object);

            var workspace = io.CreateWorkspace("Finance");
            // A minimal ClientQuery read through the XML serializer, carrying just its two titles.
            var query = AtlasSerializer.Xml.ReadObject<ClientQuery>(
                "<ClientQuery xmlns=\"http://www.uploader.example/JetUploader10\"><ContentControlTitle>Sales report</ContentControlTitle><Title>Sales</Title></ClientQuery>");
            workspace.SaveSnippet(AtlasSnippet.Create(query), "Reports", "Monthly", true);
            var loaded = io.LoadWorkspaces().Single(w => w.Title == "Finance");
            var file = loaded.GetSnippets().Single();
            Assert.Equal("Sales", Assert.IsType<ClientQuery>(loaded.LoadSnippet(file.FileName).Queries.Single()).Title);

            // After a rename, snippets are saved in the renamed folder.
            workspace.Rename("Planning");
            workspace.SaveSnippet(AtlasSnippet.Create(query), "Reports", "Weekly", true);
            // Planning holds two snippets: the one saved before the rename and the one saved
            // after, so renaming carries existing snippets along.
            Assert.Equal(2, io.LoadWorkspaces().Single(w => w.Title == "Planning").GetSnippets().Count());

            io.SaveUserSettings(new AtlasUserSettings { LastActiveWorkspaceTitle = "Finance", IsShowSystemNames = true });
            var settings = io.LoadUserSettings();
            Assert.Equal("Finance", settings.LastActiveWorkspaceTitle);
            Assert.True(settings.IsShowSystemNames);

            var list = new AtlasDataSourceList("Sales", DataPlatform.OData);
            list.AddEntry(new DataSourceEntry("Orders", "Sales orders", "Table", 1));
            io.SaveDataSourceList("Favourites", list);
            var lists = io.GetDataSourceListFiles();
            // Only Favourites was saved, yet a default Suggestions list is also returned.
            Assert.True(lists["Suggestions"].IsDefault);
            Assert.Equal("Sales orders", lists["Favourites"].Single().GetDataSourceEntry("Orders").Label);
        }

        [Fact]
        public void QueryDependencyGraph_OrdersRefreshAfterReferencedQueries()
        {
            // Orders filters on a reference to Customers and Lines on one to Orders, giving the
            // chain Customers, then Orders, then Lines.
            var customers = Query("Customers", null);
            var orders = Query("Orders", "=Customers");
            var lines = Query("Lines", "=Orders");
            var graph = new QueryDependencyGraph(AtlasReference.ParseAddIn);

            // Queries are loaded in reverse of their dependency order, so the sorted result cannot
            // come from input order.
            graph.Load(new[] { lines, orders, customers });

            Assert.Equal(new[] { "Customers", "Orders", "Lines" }, graph.GetSortedQueries().Select(q => q.ContentControlTitle));
            // FindDependents returns the named query itself followed by the queries that depend on
            // it, leaving out Customers, which Orders depends on.
            Assert.Equal(new[] { "Orders", "Lines" }, graph.FindDependents(new[] { "Orders" }).Select(q => q.ContentControlTitle));
        }

        [Fact]
        public void RangeDateConverter_ConvertsDateFiltersToTargetCulture()
        {
            var query = new ServerQuery();
            var ds = DataSource.Create(DataSourceType.Table, "Orders");
            query.AddDataSource(ds);
            // Date filter items in the source culture en-GB: a range, an exclusion, and a strict
            // lower bound written as six digits ddMMyy, which becomes 1 March 2020.
            var date = new FieldString(ds, "Day", "31/12/2020..15/01/2021, !01/02/2020, >010320");
            date.Attributes["Type"] = "Date";
            ds.RangeFields["Day"] = date;
            // A date-only DateTime filter covers its whole day in the client's culture, whatever the thread's.
            var time = new FieldString(ds, "Time", "31/12/2020");
            time.Attributes["Type"] = "DateTime";
            ds.RangeFields["Time"] = time;
            var threadCulture = Thread.CurrentThread.CurrentCulture;
            // en-US would read 01/02/2020 as 2 January, so setting it shows that the conversion
            // uses the en-GB culture passed in. The finally block restores the culture so later
            // tests see the original one.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {
                // Dates go out as yyyy-MM-dd and date-times as yyyy-MM-dd HH:mm.
                RangeDateConverter.Convert_generic(query, "yyyy-MM-dd", "yyyy-MM-dd HH:mm", new CultureInfo("en-GB"), null, CultureInfo.InvariantCulture);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = threadCulture;
            }

            // Spaces after commas are dropped and each item keeps its operator: .., ! or >.
            Assert.Equal("2020-12-31..2021-01-15,!2020-02-01,>2020-03-01", date.Value);
            // The expected bounds are 00:00 and 23:59 local time on 31 December 2020, converted to
            // UTC here as well, so the assertion holds in any time zone.
            string Utc(int hour, int minute) => new DateTime(2020, 12, 31, hour, minute, 0, DateTimeKind.Local).ToUniversalTime().ToString("yyyy-MM-dd HH:mm");
            Assert.Equal(Utc(0, 0) + ".." + Utc(23, 59), time.Value);
        }

        /// <summary>
        /// Field keys in the form the upload results use: Table, table name, field name.
        /// </summary>
        private const string Customer = "Table.Orders.Customer", Amount = "Table.Orders.Amount";

        [Fact]
        public void Upload_IsConsolidatedThenSplitIntoTasks()
        {
            var upload = OrdersUpload(out var template);
            var host = new UploadHost();
            // Column values per row: the fourth row has neither an amount nor a customer, and
            // OrdersUpload makes the customer mandatory.
            host.Controls["Customers"] = new List<object> { "C1", "C2", "C1", "" };
            host.Controls["Amounts"] = new List<object> { "10", "20", "30", "" };
            var data = new List<IQueryResult>();
            var logs = new List<TransactionLog>();

            // A null result means consolidation finished without an error; it adds one result to
            // data and one log to logs.
            Assert.Null(UploadDataConsolidation.ResolveUploadTemplate(upload, data, logs, host));

            // The constant is repeated, the row without a customer (mandatory) is dropped with a
            // warning, amounts are typed.
            var rows = Rows(data.Single(), Customer, Amount, "Table.Orders.Status");
            Assert.Equal(new[] { "C1|10|Open", "C2|20|Open", "C1|30|Open" }, rows);
            // The amounts were given as text but come back as double, from the column's Real type.
            Assert.IsType<double>(Values(data.Single(), Amount).First());
            Assert.Contains("Mandatory fields must be filled in", logs.Single().WarningMessages.SelectMany(m => m.Value).Single());

            var statement = new UploadStatement(upload) { Title = "Orders", SplitByColumnFieldKey = Customer };
            // Splitting by Customer gives one item per distinct value in first-seen order, C1 then
            // C2, each with only its own rows and its own copy of the upload query.
            var split = new UploadTaskSplitter().SplitTask(statement, data);

            Assert.Equal(new[] { "C1", "C2" }, split.SplitItems.Select(s => s.SplitByValue));
            Assert.Equal(new[] { "C1|10", "C1|30" }, Rows(split.SplitItems[0].UploadData.Single(), Customer, Amount));
            Assert.NotSame(upload, split.SplitItems[0].UploadQuery);

            // A zero in a SkipZero Int16 column drops its record.
            var skipping = OrdersUpload(out var withQuantity, "Quantity:Int16:=Quantities");
            // With quantities 0, 5, 2 and empty, the first record is dropped for its zero and the
            // fourth for its missing customer, leaving C2|5 and C1|2.
            withQuantity.Columns.Last().IsSkipZero = true;
            host.Controls["Quantities"] = new List<object> { "0", "5", "2", "" };
            data.Clear();
            UploadDataConsolidation.ResolveUploadTemplate(skipping, data, logs, host);
            Assert.Equal(new[] { "C2|5", "C1|2" }, Rows(data.Single(), Customer, "Table.Orders.Quantity"));
        }

        [Fact]
        public void JournalUpload_SplitKeepsItsHeaderAndLineRows()
        {
            // Builds two templates, Header with J1 and Line with D1, D2, D1, each with a single
            // Key column and its own result in data in the same order.
            var upload = new UploadQuery { Title = "Journal", QueryType = QueryType.JournalHeader };
            var data = new List<IQueryResult>();
            foreach (var (table, values) in new[] { ("Header", new[] { "J1" }), ("Line", new[] { "D1", "D2", "D1" }) })
            {
                var server = new ServerQuery();
                var ds = DataSource.Create(DataSourceType.Table, table);
                server.AddDataSource(ds);
                var field = FieldOutputField.Create(ds, "Key", "Key", "String");
                ds.OutputFields[field.Key] = field;
                var template = new UploadTemplate(server);
                template.Columns.Add(new UploadColumn(field, 0));
                upload.UploadTemplates.Add(template);
                data.Add(new QueryResult(server, values.Select(v => (IDictionary<string, object>)new Dictionary<string, object> { { field.Key, v } })));
            }

            // The split key names a column of the Line template only.
            var split = new UploadTaskSplitter().SplitTask(new UploadStatement(upload) { SplitByColumnFieldKey = "Table.Line.Key" }, data);

            Assert.Equal(new[] { "D1", "D2" }, split.SplitItems.Select(s => s.SplitByValue));
            // Each split item keeps the whole header result but only the line rows matching its
            // value, so the first item has D1 twice.
            Assert.Equal(new[] { "J1" }, Rows(split.SplitItems[0].UploadData[0], "Table.Header.Key"));
            Assert.Equal(new[] { "D1", "D1" }, Rows(split.SplitItems[0].UploadData[1], "Table.Line.Key"));
        }

        [Fact]
        public void BatchRunnerLogic_RunsResumesAndSkips()
        {
            // BatchHost records every upload title and gives the titles in Failing an error
            // message.
            var host = new BatchHost();
            var batch = new BatchTask();
            foreach (var title in new[] { "A", "B", "C" })
                batch.Statements.Add(new UploadStatement(new UploadQuery { Title = title }) { Title = title });
            var logic = new BatchRunnerLogic(batch, host);

            host.Failing.Add("B");
            // With B failing, the run stops after B: A succeeds, B is in error and C stays Ready,
            // yet the last event still reports BatchExecuted.
            var events = logic.RunRestart(CancellationToken.None).ToList();
            Assert.Equal(BatchRunEvent.BatchExecuted, events.Last().EventType);
            Assert.Equal(new[] { "A", "B" }, host.Uploaded);
            Assert.Equal(new[] { ExecutionState.Success, ExecutionState.Error, ExecutionState.Ready }, States(batch));
            Assert.True(batch.HasError());

            host.Failing.Clear();
            // Resume starts again at the failed statement, so B is uploaded a second time and then
            // C, leaving all three in Success.
            logic.RunResume(CancellationToken.None).ToList();
            Assert.Equal(new[] { "A", "B", "B", "C" }, host.Uploaded);
            Assert.Equal(new[] { ExecutionState.Success, ExecutionState.Success, ExecutionState.Success }, States(batch));

            host.Uploaded.Clear();
            host.Failing.Add("A");
            // A restart with A failing stops at A, and Skip then marks A as Skipped and runs B and
            // C. Uploaded was cleared first, so A appears once.
            logic.RunRestart(CancellationToken.None).ToList();
            logic.RunSkip(CancellationToken.None).ToList();
            Assert.Equal(new[] { "A", "B", "C" }, host.Uploaded);
            Assert.Equal(new[] { ExecutionState.Skipped, ExecutionState.Success, ExecutionState.Success }, States(batch));
        }

        [Fact]
        public void ReplaceConnections_RenameEveryQueryOfTheDocumentAndSaveIt()
        {
            // The report's single server query gets the connection name Test, the same name
            // OrdersUpload gives its template.
            var report = Query("Report", null);
            ((IServerQuery)report.GetServerQueries().Single()).DataConnection = new DataConnection { Name = "Test" };
            var upload = OrdersUpload(out _);
            var saver = new SaveManager();
            var builder = new ReplaceConnectionBuilder();
            // One IReplaceQueryConnections per query of the document, each built with the same
            // saver.
            var document = new IReplaceQueryConnections[] { builder.BuildForQuery(report, saver), builder.BuildForQuery(upload, saver) };
            var map = new Dictionary<string, string> { { "Test", "Production" } };

            // Each item lists the connection of its own query, so Test appears twice.
            Assert.Equal(new[] { "Test", "Test" }, document.SelectMany(d => d.GetConnections()).Select(c => c.Name));
            Assert.True(document.All(d => d.ReplaceAll(map, new ReplaceDataConnectionVisitor(map))));

            Assert.Equal("Production", report.GetServerQueries().Single().DataConnection.Name);
            Assert.Equal("Production", upload.UploadTemplates[0].Query.DataConnection.Name);
            // The saver records one entry per item in document order: the report as Report and the
            // upload by its title.
            Assert.Equal(new[] { "Report", "Orders upload" }, saver.Saved);
        }

        /// <summary>A report on its own table, filtered on Id by a reference (when one is given).</summary>
        internal static ClientQuery Query(string title, string refersTo, string lastValue = "")
        {
            // ClientQuery is created through a non-public constructor; Single then requires that
            // it comes with exactly one server query.
            var query = (ClientQuery)Activator.CreateInstance(typeof(ClientQuery), true);
            query.ContentControlTitle = title;
            var server = (ServerQuery)query.GetServerQueries().Single();
            var ds = DataSource.Create(DataSourceType.Table, title);
            server.AddDataSource(ds);
            if (refersTo != null)
            {
                // The Id filter carries lastValue as its current value and refers to the query
                // named in refersTo, such as =Customers.
                var filter = new FieldString(ds, "Id", lastValue);
                filter.SetRefersTo(refersTo);
                ds.RangeFields["Id"] = filter;
            }
            return query;
        }

        private static UploadQuery OrdersUpload(out UploadTemplate template, params string[] moreColumns)
        {
            var server = new ServerQuery();
            ((IServerQuery)server).DataConnection = new DataConnection { Name = "Test" };
            var ds = DataSource.Create(DataSourceType.Table, "Orders");
            server.AddDataSource(ds);
            template = new UploadTemplate(server);
            int order = 0;
            // Each spec is Name:Type:UploadValue, where a value starting with = names a control
            // that UploadHost resolves and anything else is a constant such as Open. Extra specs
            // are appended after the three standard columns, and only Customer is mandatory.
            foreach (var column in new[] { "Customer:String:=Customers", "Amount:Real:=Amounts", "Status:String:Open" }.Concat(moreColumns))
            {
                var parts = column.Split(':');
                var field = FieldOutputField.Create(ds, parts[0], parts[0], parts[1]);
                ds.OutputFields[field.Key] = field;
                // order numbers the columns 0, 1, 2 and on, following the order of the specs.
                template.Columns.Add(new UploadColumn(field, order++) { UploadValue = parts[2], IsMandatory = parts[0] == "Customer" });
            }
            var upload = new UploadQuery { Title = "Orders upload" };
            upload.UploadTemplates.Add(template);
            return upload;
        }

        private static IEnumerable<object> Values(IQueryResult result, string column)
        {
            // The iterator body, InitReader included, runs only once the sequence is enumerated.
            result.InitReader();
            while (result.Read()) yield return result.GetValue(column);
        }

        private static List<string> Rows(IQueryResult result, params string[] columns)
        {
            var rows = new List<string>();
            // Values are written with the invariant culture, so the double 10 prints as 10 on any
            // machine.
            result.InitReader();
            while (result.Read()) rows.Add(string.Join("|", columns.Select(c => Convert.ToString(result.GetValue(c), CultureInfo.InvariantCulture))));
            return rows;
        }

        /// <summary>
        /// One state per statement run, in the order GetStatementRuns returns them.
        /// </summary>
        private static ExecutionState[] States(BatchTask batch) => batch.GetStatementRuns().Select(r => r.GetStatus().State).ToArray();

        /// <summary>The workbook as upload consolidation reads it: named controls with cell values.</summary>
        private class UploadHost : ReferenceResolverBase, IUploadDataConsolidationAddInHost
        {
            /// <summary>
            /// Cell values by control name, filled by each test before consolidation.
            /// </summary>
            public Dictionary<string, List<object>> Controls { get; } = new Dictionary<string, List<object>>();

            public override ResolveControlResult GetControlValues(ResolveControlParameter parameter)
            {
                var result = new ResolveControlResult();
                // Unknown names come back unresolved with no values, and known ones get a copy of
                // the list.
                if (Controls.TryGetValue(parameter.ControlName, out var values))
                {
                    result.IsResolved = true;
                    result.Values = values.ToList();
                }
                return result;
            }

            /// <summary>
            /// No entity is found for any table, and every enum value resolves to -1.
            /// </summary>
            public Entity EntityByName(string connectionName, string tableName) => null;
            public List<int> ResolveEnum(string connectionName, List<string> values, string enumType) => values.Select(v => -1).ToList();
            public ReferenceResolverBase GetReferenceResolver() => this;
            public bool IsSameNamedRange(string address1, string address2) => address1 == address2;
        }

        /// <summary>The add-in as a batch run reaches it: uploads are recorded, named ones fail.</summary>
        private class BatchHost : IBatchStatementExecutionHost, IUploadStatementRunnerHost
        {
            /// <summary>
            /// Titles in the order RunUpload was called; a title repeats when its statement runs
            /// again.
            /// </summary>
            public List<string> Uploaded { get; } = new List<string>();
            public HashSet<string> Failing { get; } = new HashSet<string>();

            public ResolveUploadResult RunUpload(UploadQuery uploadQuery, bool skipIfNoData)
            {
                Uploaded.Add(uploadQuery.Title);
                var log = new TransactionLog();
                // A title in Failing gets an error message in its log, and the batch test expects
                // that error to put the statement into the Error state.
                if (Failing.Contains(uploadQuery.Title)) log.AddErrorMessage(1, "Upload of " + uploadQuery.Title + " failed");
                return new ResolveUploadResult(new List<TransactionLog> { log }, new List<IQueryResult>(), uploadQuery);
            }

            /// <summary>
            /// The overload that takes data ignores it and runs as the first one with skipIfNoData
            /// false.
            /// </summary>
            public ResolveUploadResult RunUpload(UploadQuery uploadQuery, IList<IQueryResult> uploadData) => RunUpload(uploadQuery, false);
            /// <summary>
            /// The remaining members either do nothing, return fixed values or throw
            /// NotSupportedException.
            /// </summary>
            public SplitTaskResult SplitUploadStatement(UploadStatement uploadStatement) => throw new NotSupportedException();
            public void SetTextContent(string controlName, string text) { }
            public void ShowMessage(string title, string message) { }
            public IStateScope BusyAndDisableEventsScope() => null;
            public IBatchOperation GetSaveOperation(RunStatementParameter parameter) => throw new NotSupportedException();
            public IUploadStatementRunnerHost GetUploadStatementRunnerHost() => this;
            public ControlResolverBase GetControlResolver() => new GenericControlResolver(p => new ResolveControlResult());
            public string GetActiveDocumentFilename() => "Book1.xlsx";
        }

        private class SaveManager : IReplaceQuerySaveManager
        {
            /// <summary>
            /// Records a name for every save call: the id for queries, the title for uploads, and
            /// batch for batch tasks.
            /// </summary>
            public List<string> Saved { get; } = new List<string>();
            public void SaveQuery(string queryId, ClientQuery clientQuery) => Saved.Add(queryId);
            public void SaveUploadQuery(UploadQuery uploadQuery) => Saved.Add(uploadQuery.Title);
            public void SaveBatchTask(BatchTask batchTask) => Saved.Add("batch");
        }
    }
}
