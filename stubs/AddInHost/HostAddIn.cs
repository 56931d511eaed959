/*
 * Host example: the spreadsheet add-in's own part (IAddInAtlas) that the shared controller drives,
 * and its output writer (IAddInRunQuery) that places a query's result into the in-memory sheet.
 * Saved queries live in the workbook's document query manager under their content control title;
 * a report's cells are named by that title. Members no job calls throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.CommonClient.AddIn;
using RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.CommonClient.AddIn.QueryRunner;
using RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections;
using RalsaZo.Atlas.CommonClient.AddIn.Upload.UploadSplitter;
using RalsaZo.Atlas.Controls.MVM;
using RalsaZo.Atlas.Controls.MVM.Batch.AddIn;
using RalsaZo.Atlas.Controls.MVM.DocumentQueryManager;
using RalsaZo.Atlas.Controls.MVM.FilterGeneration.AddIn;
using RalsaZo.Atlas.Controls.MVM.QueryRunner;
using RalsaZo.Atlas.Controls.MVM.VerifyConnection;

namespace AddInHost
{
    /// <summary>Where a snippet was dropped.</summary>
    public class DropInfo : IDropInfo
    {
        public DropInfo(Cell target)
        {
            Target = target;
        }

        public Cell Target { get; }
    }

    public class HostAddIn : IAddInAtlas, IAddInRunQuery
    {
        private readonly AddInHost _host;

        public HostAddIn(AddInHost host)
        {
            _host = host;
        }

        private Workbook Book => _host.Book;

        /// <summary>Lifecycle notifications received, in order.</summary>
        public List<string> Lifecycle { get; } = new List<string>();

        public void OnAtlasInitialized() => Lifecycle.Add("Initialized");
        public void OnAtlasEnabled() => Lifecycle.Add("Enabled");
        public void OnAtlasDisabled() => Lifecycle.Add("Disabled");
        public void OnAtlasShutdown() => Lifecycle.Add("Shutdown");

        public HostAppType HostApplicationType => HostAppType.Excel;

        public void SaveQueryInDocument(ClientQuery query) => Book.Queries.SaveQuery(query.ContentControlTitle, query);

        public List<ClientQuery> GetQueriesAtSelection(object selection)
        {
            return Book.Queries.GetSavedQueries()
                .Where(q => Book.Names.TryGetValue(q.ContentControlTitle, out var block) && block.Contains((Cell)selection)).ToList();
        }

        public IDocumentQueryManager DocumentQueryManager => Book.Queries;

        /// <summary>Each query is refreshed whole; no master-detail refresh.</summary>
        public bool IsMasterDetailRefreshSupported => false;

        public AddInRunQueryBase GetQueryRunner() => new AddInRunQuery(_host.Controller, this);

        /// <summary>The dropped query is placed where it was dropped.</summary>
        public AddInRunQueryBase GetDropRunner(IDropInfo dropInfo)
        {
            Book.Active = ((DropInfo)dropInfo).Target;
            return GetQueryRunner();
        }

        public void OnRenameControl(string oldName, string newName) => Lifecycle.Add($"Renamed {oldName} to {newName}");

        /// <summary>Deleting a control removes its cells from the sheet.</summary>
        public void OnDeleteControl(string controlName) => Book.Clear(controlName);

        public List<IStyleInspector> GetStyleInspectors() => new List<IStyleInspector>();

        public IEnumerable<IReplaceQueryConnections> GetReplaceConnectionQueries()
        {
            var builder = new ReplaceConnectionBuilder();
            var saveManager = new AddInReplaceQuerySaveManager(Book.Queries);
            return Book.Queries.GetSavedQueries().Cast<IQuery>().Concat(Book.Queries.GetUploadQueries()).Concat(Book.Queries.GetBatchTasks())
                .Select(q => builder.BuildForQuery(q, saveManager));
        }

        public UploadTaskSplitter CreateUploadSplitter() => new UploadTaskSplitter();

        public QueryDependencyGraph CreateQueryDependencyGraph() => new QueryDependencyGraph(AtlasReference.ParseAddIn);

        /// <summary>No estimate: the queries are listed at once, without a progress window.</summary>
        public int EstimateReplaceConnectionQueriesCount() => -1;

        public IBatchStatementExecutionHost GetBatchStatementExecutionHost() => new BatchStatementExecutionHost(_host.Controller);

        public IAddInFilterGeneratorInteractive GetFilterGenerator() => throw new NotSupportedException("This host draws no filter layouts");
        public IList<ClientQuery> GetQueriesAffectedByValueChange(object selection) => throw new NotSupportedException();
        public List<ClientQuery> GetDependentQueries(object selection) => throw new NotSupportedException();
        public void RemoveUnusedQueries() => throw new NotSupportedException();
        public ICacheFromLocalTable LocalTableCacheBehaviour => throw new NotSupportedException();
        public bool IsManualRefresh => throw new NotSupportedException();

        // ---- IAddInRunQuery ----

        /// <summary>
        /// Writes a header of column labels and one row per record at the selection, or over the
        /// report's own cells when refreshing, and names the block by the query's title.
        /// </summary>
        public void InsertReport(ClientQuery query, IQueryResult result, string error, bool isRefreshing)
        {
            var name = query.ContentControlTitle;
            var anchor = isRefreshing && Book.Names.TryGetValue(name, out var old) ? old.TopLeft : Book.Active;
            Book.Clear(name);
            var columns = query.UnionQuery.Columns;
            for (var c = 0; c < columns.Count; c++)
            {
                Book[anchor.Offset(0, c)] = columns[c].Label;
            }
            var rows = 0;
            result.InitReader();
            while (result.Read())
            {
                rows++;
                for (var c = 0; c < result.ColumnNames.Count; c++)
                {
                    Book[anchor.Offset(rows, c)] = result.GetStringValue(result.ColumnNames[c], CultureInfo.InvariantCulture);
                }
            }
            Book.Names[name] = new Block(anchor, rows + 1, Math.Max(1, columns.Count));
            if (!string.IsNullOrEmpty(error))
            {
                _host.View.ShowInfoMessage($"{name}: {error}");
            }
        }

        public void InsertChart(ClientQuery query, IQueryResult result, string error, bool isRefreshing) => throw new NotSupportedException();
        public void InsertFormula(ClientQuery query, string formula, string error, bool isRefreshing) => throw new NotSupportedException();
        public void InsertLookup(ClientQuery query, string error, bool isRefreshing) => throw new NotSupportedException();
        public void InsertLabel(ClientQuery query, string label, string error, bool isRefreshing) => throw new NotSupportedException();
    }
}
