/*
 * The central add-in controller that the batch and upload hosts here depend on. It exposes the
 * core, view, host add-in and service client, and offers per-connection metadata lookups, query
 * insertion and inspection, upload queries, batch tasks, snippets, workspaces, parameters and
 * control renaming. The hosts keep a reference to it and reach everything through Core, View,
 * AtlasAddIn, Client, EntityByName and GetUploadLogic.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.CommonClient.AddIn.Upload;
using RalsaZo.Atlas.Contracts.Contract;
using RalsaZo.Atlas.Controls.MVM.Inspectors;
using RalsaZo.Atlas.Controls.MVM.VerifyConnection;

namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IAtlasController
	{
		IAddInCore Core { get; }
		IAddInView View { get; }
		IAddInAtlas AtlasAddIn { get; }
		IAtlasIO IO { get; }
		AtlasUserSettings UserSettings { get; }
		List<ServiceViewModel> Services { get; }
		ServiceViewModel GetService(string connectionName);
		LicTypeAccessVisibility LicenseCapabilities { get; }
		Task Initialize();
		/// <summary>
		/// Uploads through AddInUploadLogicHost need this client to be a
		/// ClientServiceResilientProxy; otherwise the timeout scope throws before sending.
		/// </summary>
		IAtlasClientService Client { get; }
		AddInRunQueryResult InsertQuery(RunQueryParameter runParameter);
		AddInRunQueryResult RefreshQueries(RefreshParameter parameter);
		void InspectQuery(ClientQuery query, bool isFilterTabActive);
		void ShowErrorMessage(string message, params System.Exception[] e);
		IQueryResult RunUnionQuery(UnionQuery unionQuery);
		List<int> ResolveEnum(string connectionName, List<string> enumValues, string enumType);
		Dictionary<string, string> GetLabelsByLanguage(string connectionName, IEnumerable<string> labelIdentifier, string language);
		Entity EntityByName(string connection, string tableName);
		/// <summary>
		/// The refresh flag defaults to false when left out.
		/// </summary>
		Entity Entity(string connection, string tableName, bool refresh = false);
		List<Entity> EntityList(string connection);

		Entity MainTable(string connectionName, string tableName, string fieldName);
		void InsertField(string contentTitle);

		string GetUniqueContentName(string contentName);

		List<UploadQuery> GetUploadQueries();
		void InsertUploadQuery(UploadQuery query);

		/// <summary>
		/// AddInUploadStatementRunnerHost asks for this again on every call instead of keeping it.
		/// </summary>
		AddInUploadLogic GetUploadLogic();
		void DeleteUploadQuery(UploadQuery query);
		List<BatchTask> GetBatchTasks();
		void DeleteBatchTask(BatchTask task);
		void SaveBatchTask(BatchTask task);
		/// <summary>
		/// RenameControl and DeleteControl return a bool, unlike the void notifications on
		/// IAddInAtlas.
		/// </summary>
		bool RenameControl(string oldName, string newName);
		AtlasSnippet ImportSnippet(AtlasSnippet snippet);
		void BeginDragSnippet(AtlasSnippet snippet);
		void EndDragSnippet();
		void CancelDragSnippet();
		ApplicationState State { get; set; }
		IWorkspace CurrentWorkspace { get; set; }
		List<IWorkspace> Workspaces { get; }
		void RenameParameter(DocumentParameter parameter, string newName);
		bool IsReferenceExist(string referenceName);
		string ResolveColumnLabel(string connectionName, string customLabel);
		void ResolveQueryColumnLabels(ClientQuery query);
		string GetUniqueOutputNameForQuery(ClientQuery query);
		void ValidateDocumentConnections(bool alwaysShowDialog);
		DocumentParameter ResolveParameter(string controlName);
		void Shutdown();
		bool IsEnabled { get; set; }
		bool DeleteControl(string controlName);
		AtlasSnippet OpenSnippetDialog();
		Documentation GetDocumentation();

		void ShowVerifyConnectionDialog(VerifyConnectionViewModel verifyViewModel, string title, string subTitle);

		void SetActiveQuery(ClientQuery query);
	}
}
