/*
 * The contract a host-specific add-in fulfils so the shared controller can drive it. It covers
 * lifecycle callbacks, storing queries in the document, finding queries by selection or by changed
 * values, creating query and drop runners, and being told when controls are renamed or deleted. It
 * also covers replacing connections, splitting uploads and hosting batch execution. Selections are
 * passed as untyped objects, so each host reads its own selection type.
 */
using System.Collections.Generic;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient.AddIn;
using RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.CommonClient.AddIn.QueryRunner;
using RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections;
using RalsaZo.Atlas.CommonClient.AddIn.Upload.UploadSplitter;
using RalsaZo.Atlas.Controls.MVM.DocumentQueryManager;
using RalsaZo.Atlas.Controls.MVM.FilterGeneration.AddIn;

namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IAddInAtlas
	{
		void OnAtlasInitialized();
		void OnAtlasEnabled();
		void OnAtlasDisabled();
		void OnAtlasShutdown();
		HostAppType HostApplicationType { get; }
		void SaveQueryInDocument(ClientQuery query);
		List<ClientQuery> GetQueriesAtSelection(object selection);
		IDocumentQueryManager DocumentQueryManager { get; }
		bool IsMasterDetailRefreshSupported { get; }
		IList<ClientQuery> GetQueriesAffectedByValueChange(object selection);
		AddInRunQueryBase GetQueryRunner();
		/// <summary>
		/// Unlike GetQueryRunner, this runner depends on the drop information passed in.
		/// </summary>
		AddInRunQueryBase GetDropRunner(IDropInfo dropInfo);
		void OnRenameControl(string oldName, string newName);
		void OnDeleteControl(string controlName);
		List<ClientQuery> GetDependentQueries(object selection);
		List<IStyleInspector> GetStyleInspectors();
		IEnumerable<IReplaceQueryConnections> GetReplaceConnectionQueries();
		/// <summary>
		/// AddInUploadStatementRunnerHost calls this again for each splitter it needs.
		/// </summary>
		UploadTaskSplitter CreateUploadSplitter();
		void RemoveUnusedQueries();
		ICacheFromLocalTable LocalTableCacheBehaviour { get; }

		bool IsManualRefresh { get; }
		QueryDependencyGraph CreateQueryDependencyGraph();
		int EstimateReplaceConnectionQueriesCount();
		IAddInFilterGeneratorInteractive GetFilterGenerator();
		IBatchStatementExecutionHost GetBatchStatementExecutionHost();
	}

}
