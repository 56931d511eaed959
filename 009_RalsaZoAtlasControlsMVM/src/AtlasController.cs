/*
 * Connects the host document to the reporting service client. The constructor attaches the ribbon
 * handlers, builds the ApplicationState and loads user settings. Initialize then loads labels on a
 * background task, and on the UI scheduler Enable loads the licence, initialises IO, loads
 * workspaces and attaches the document handlers; any failure falls back to Disable. Renaming a
 * control or parameter, deleting a control and importing a snippet all go through the document
 * query manager, and renames then rewrite references across saved queries, upload queries and
 * batch tasks. A busy flag set by nested scope objects stops RunQuery from starting during another
 * busy operation, and an entity cache keyed by concatenated names cuts repeated service lookups.
 */
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.CommonClient.AddIn;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.CommonClient.AddIn.QueryRunner;
using RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections;
using RalsaZo.Atlas.CommonClient.AddIn.Upload;
using RalsaZo.Atlas.Contracts.Contract;
using RalsaZo.Atlas.Controls.MVM.AddInUpload;
using RalsaZo.Atlas.Controls.MVM.DocumentQueryManager;
using RalsaZo.Atlas.Controls.MVM.Inspectors;
using RalsaZo.Atlas.Controls.MVM.Panes;
using RalsaZo.Atlas.Controls.MVM.VerifyConnection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace RalsaZo.Atlas.Controls.MVM
{
    public class AtlasController : IAtlasController
    {
        /// <summary>
        /// LoadWorkspaces clears and refills this list in place, so code that holds a reference to
        /// it sees the reloaded workspaces.
        /// </summary>
        public List<IWorkspace> Workspaces { get; } = new List<IWorkspace>();
        private string? _appTitle;
        private readonly IAtlasIO _io;
        private AtlasUserSettings? _userSettings;
        private bool _isInitialized;
        /// <summary>
        /// The factory is called on every read of Client, not once; if it throws, the add-in is
        /// disabled and the exception is rethrown.
        /// </summary>
        private readonly Func<IAtlasClientService>? _getClient;
        private readonly SnippetDragDropBehaviour _snippetDragState;
        /// <summary>
        /// Keys join the names with a '\0' separator, e.g. connection "Sales" and table "Orders"
        /// give "Sales\0Orders". MainTable appends the field name and may store null values, and
        /// EntityByName and Entity write to the same dictionary.
        /// </summary>
        private readonly Dictionary<string, Entity> _entityCache = new Dictionary<string, Entity>();
        /// <summary>
        /// Matches any character that is not a word character, digit or underscore. One match is
        /// enough for RenameControl to reject a name: "Total Sales" fails on the space, while
        /// "Total_Sales2" passes.
        /// </summary>
        private readonly Regex _invalidContentName = new Regex(@"[^\w\d_]");
        /// <summary>
        /// True only while LoadUserSettings pushes saved values into State, so
        /// OnApplicationStateChanged does not write those values straight back to disk.
        /// </summary>
        private bool IsLoadingUserSettings;
        /// <summary>
        /// The order matters: IO must be assigned before State is created, because State's save
        /// delegate reads IO. State must exist before the ribbon is restricted, and
        /// LoadUserSettings runs last because it needs both IO and State.
        /// </summary>
        public AtlasController(IAddInCore core, IAddInAtlas atlasAddin, IAddInView view, IAddInRibbon ribbon, IAtlasIO io, Func<IAtlasClientService> getClient)
        {
            _getClient = getClient;
            _io = io;
            _snippetDragState = new SnippetDragDropBehaviour(this);
            Ribbon = ribbon;
            View = view;
            // This is the only argument checked for null; the other dependencies are stored as
            // given.
            AtlasAddIn = atlasAddin ?? throw new ArgumentNullException(nameof(AtlasAddIn));
            Core = core;
            State = new ApplicationState(settings => IO.SaveUserSettings(settings))
            {
                OnChanged = OnApplicationStateChanged,
            };
            State.Initialize(AtlasAddIn.HostApplicationType);
            // At this point the ribbon is restricted using only the host application type;
            // LoadLicense restricts it again once the licence capabilities are known.
            State.RestrictAddInRibbon(Ribbon);
            AddRibbonHandlers();
            LoadUserSettings();
        }

        /// <summary>
        /// Only IsShowSystemNames is copied from the state into the user settings, and settings are
        /// saved only when that value actually differs. Repeated notifications without a change
        /// therefore cause no disk writes. Failures are logged rather than shown to the user.
        /// </summary>
        private void OnApplicationStateChanged(ApplicationState state)
        {
            if (IsLoadingUserSettings)
            {
                return;
            }
            try
            {
                if (state != null && IO != null && UserSettings != null)
                {
                    var change = false;
                    if (UserSettings.IsShowSystemNames != state.IsShowSystemNames)
                    {
                        UserSettings.IsShowSystemNames = state.IsShowSystemNames; change = true;
                    }
                    if (change)
                    {
                        IO.SaveUserSettings(UserSettings);
                    }
                }
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Failed to save user settings: Application state changed", e);
            }
        }

        /// <summary>
        /// Called only from Enable. Initialize and Disable remove these handlers first, so calling
        /// Initialize again does not leave a second subscription.
        /// </summary>
        private void AddCoreHandlers()
        {
            Core.DropSnippet += OnDropSnippet;
            Core.DocumentOpened += OnDocumentOpened;
        }

        private void RemoveCoreHandlers()
        {
            Core.DropSnippet -= OnDropSnippet;
            Core.DocumentOpened -= OnDocumentOpened;
        }

        /// <summary>
        /// Ribbon handlers are attached in the constructor whether or not the add-in is enabled,
        /// and only Shutdown removes them.
        /// </summary>
        private void AddRibbonHandlers()
        {
            Ribbon.Upload.Clicked += OnShowUpload;
            Ribbon.Batch.Clicked += OnShowBatch;
            Ribbon.ValidateConnections.Clicked += OnValidateDocumentConnections;
            Ribbon.DataInspector.Clicked += OnShowDataTab;
            Ribbon.FilterInspector.Clicked += OnShowFilterTab;
            Ribbon.StyleInspector.Clicked += OnShowStyleInspector;
            Ribbon.Navigation.Clicked += OnShowNavigation;
        }

        private void RemoveRibbonHandlers()
        {
            Ribbon.Upload.Clicked -= OnShowUpload;
            Ribbon.Batch.Clicked -= OnShowBatch;
            Ribbon.ValidateConnections.Clicked -= OnValidateDocumentConnections;
            Ribbon.DataInspector.Clicked -= OnShowDataTab;
            Ribbon.FilterInspector.Clicked -= OnShowFilterTab;
            Ribbon.StyleInspector.Clicked -= OnShowStyleInspector;
            Ribbon.Navigation.Clicked -= OnShowNavigation;
        }

        /// <summary>
        /// Returns null when the user cancels the file dialog; otherwise the chosen file is
        /// deserialised as a snippet through the IO dialog filter's type.
        /// </summary>
        public AtlasSnippet? OpenSnippetDialog()
        {
            AtlasSnippet? snippet = null;
            var dialogFile = View.ShowOpenDialog("Select snippet", IO.GetDialogFilter(typeof(AtlasSnippet)));
            if (dialogFile != null)
            {
                using (var stream = dialogFile.OpenRead())
                    snippet = AtlasIO.Deserialize<AtlasSnippet>(stream);
            }

            return snippet;
        }

        /// <summary>
        /// Ribbon entry point: it always shows the dialog and reports any unexpected exception to
        /// the user instead of letting it reach the ribbon.
        /// </summary>
        private void OnValidateDocumentConnections()
        {
            try
            {
                ValidateDocumentConnections(true);
            }
            catch (Exception e)
            {
                View.ShowErrorMessage("Unexpected exception when validating data sources", e);
            }
        }

        /// <summary>
        /// Walks the document's replaceable queries in order and returns the name of the first
        /// ReplaceDataConnection or SimpleReplaceDataConnection it finds. If none is found, it
        /// returns the fixed "not detected" text, not null.
        /// </summary>
        public string FindFirstDataSource()
        {
            var name = "No Atlas data source detected";
            foreach (var queryConnection in AtlasAddIn.GetReplaceConnectionQueries())
            {
                var connection = queryConnection.GetConnections().FirstOrDefault(connection => connection is ReplaceDataConnection || connection is SimpleReplaceDataConnection);
                if (connection != null)
                {
                    name = connection.Name;
                    break;
                }
            }

            return name;
        }

        /// <summary>
        /// The busy scope is held for the whole method, including the verification below, so
        /// RunQuery cannot start while data sources are being checked. If the finder reports an
        /// error through isError or throws, the method returns without building the verification
        /// view model.
        /// </summary>
        public void ValidateDocumentConnections(bool alwaysShowDialog)
        {
            using var busyScope = AtlasBusyScope();
            var isError = false;
            List<IReplaceQueryConnections>? replaceQueryConnections = null;
            try
            {
                var finder = new FindReplaceQueryConnections(this);
                replaceQueryConnections = finder.Find(ref isError);
            }
            catch (Exception e)
            {
                ShowErrorMessage("Error when finding Atlas queries", e);
                isError = true;
            }

            if (isError || replaceQueryConnections == null)
            {
                return;
            }

            // When a fix is needed, the verification opens the manage-data-sources dialog. After
            // replacements it closes every pane of the active document and lists each change as
            // "old : new", e.g. "Sales : SalesProd". An empty replacement list shows no message.
            // alwaysShowDialog is passed through unchanged.
            var viewModel = new VerifyConnectionViewModelHost(this).Create();
            var verifyParameter =
                new VerifyConnectionParameter(replaceQueryConnections)
                .OnNeedToFixConnection(verifyViewModel =>
                {
                    ShowVerifyConnectionDialog(verifyViewModel, AtlasLabel.Instance.ManageDataSources, AtlasLabel.Instance.DataSourcesInDocument);
                })
                .OnConnectionsReplaced(replacements =>
                {
                    ActiveNavigation?.CloseAllPanes();
                    var names = replacements
                        .Select(c => $"{c.OldName} : {c.NewName}").ToArray();
                    if (names.Any())
                    {
                        var sb = new StringBuilder();
                        sb.AppendLine("Data sources changed");
                        sb.AppendLine(string.Join(Environment.NewLine, names));
                        View.ShowInfoMessage(sb.ToString());
                    }
                })
                .AlwaysShowDialog(alwaysShowDialog);

            viewModel.VerifyConnections(verifyParameter);
        }

        /// <summary>
        /// Computed on first use and then reused for ribbon loading.
        /// </summary>
        private string AppTitle => _appTitle ?? (_appTitle = global::RalsaZo.Atlas.Common.PCL.AppTitle.Title());
        private IAddInRibbon Ribbon { get; }
        public IAddInCore Core { get; }
        public IAddInView View { get; }
        public IAddInAtlas AtlasAddIn { get; }
        /// <summary>
        /// A failing factory call runs Disable on the calling thread, which removes the document
        /// handlers and notifies the add-in, before the original exception propagates.
        /// </summary>
        public IAtlasClientService Client
        {
            get
            {
                try
                {
                    return _getClient();
                }
                catch
                {
                    Disable();
                    throw;
                }
            }
        }
        /// <summary>
        /// The getter never returns null: it creates empty settings on first read. The setter also
        /// pushes the new settings into State.
        /// </summary>
        public AtlasUserSettings UserSettings
        {
            get => _userSettings ?? (_userSettings = new AtlasUserSettings());
            set
            {
                _userSettings = value;
                State.LoadUserSettings(UserSettings);
            }
        }

        public void ShowErrorMessage(string message, params Exception[] e)
        {
            View.ShowErrorMessage(message, e);
        }

        /// <summary>
        /// _isEnabled is cleared directly instead of through IsEnabled, so Disable and its
        /// OnAtlasDisabled notification do not run during shutdown. A step that throws is logged
        /// and skips the steps after it.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                RemoveCoreHandlers();
                _isEnabled = false;
                AtlasAddIn.OnAtlasShutdown();
                RemoveRibbonHandlers();
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Unexpected error when shutting down Atlas", e);
            }
        }

        /// <summary>
        /// OnAtlasInitialized fires only on the first call. Labels load on a thread-pool task, and
        /// the continuation runs on the host's UI scheduler to call Enable. The returned task is
        /// that continuation, so callers can await the whole enable sequence.
        /// </summary>
        public Task Initialize()
        {
            try
            {
                if (_isInitialized == false)
                {
                    AtlasAddIn.OnAtlasInitialized();
                }
                _isInitialized = true;
                // Handlers are removed before the continuation's Enable attaches them again, which
                // keeps repeated initialisation to a single subscription.
                RemoveCoreHandlers();
                return Task.Factory.StartNew(() =>
                {
                    var client = Client;
                    LoadLabels(client);
                }).ContinueWith(task =>
                {
                    try
                    {
                        if (task.IsFaulted && task.Exception != null)
                        {
                            // LoadLabels catches its own errors, so a fault here comes from
                            // reading Client. Flatten merges nested aggregate exceptions so the
                            // log entry below contains all of them.
                            throw task.Exception.Flatten();
                        }
                        Enable();
                    }
                    catch (Exception e)
                    {
                        AtlasEventLog.Write("Unexpected exception on initialising atlas", e);
                        // Enable sets _isEnabled only after all its loading steps, so a failure
                        // inside Enable leaves IsEnabled false and Disable is skipped.
                        if (IsEnabled)
                        {
                            Disable();
                        }
                    }
                }, CancellationToken.None, TaskContinuationOptions.AttachedToParent, Core.GetUIScheduler());
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Unexpected exception on initialising atlas", e);
                if (IsEnabled)
                {
                    Disable();
                }
                // A failure while scheduling returns a completed task, so awaiting callers do not
                // see a fault.
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// The order matters: the licence configures the ribbon first, IO must be initialised with
        /// the client before LoadWorkspaces reads through it, and the enabled flag and notification
        /// come only after the document handlers are attached.
        /// </summary>
        private void Enable()
        {
            LoadLicense(Client);
            IO.Initialize(Client);
            LoadWorkspaces();
            AddCoreHandlers();
            _isEnabled = true;
            AtlasAddIn.OnAtlasEnabled();
        }

        private void Disable()
        {
            RemoveCoreHandlers();
            _isEnabled = false;
            AtlasAddIn.OnAtlasDisabled();
        }

        /// <summary>
        /// Upload is allowed exactly when the licence does not set DisableUpload. The ribbon is
        /// reloaded with the title and capabilities, then restricted again so that the state's
        /// limits apply on top of the licence.
        /// </summary>
        private void LoadLicense(IAtlasClientService client)
        {
            LicenseCapabilities = new LicTypeAccessVisibility(client.GetLicense().LicenseCapabilities);
            var allowedUpload = !client.GetLicense().DisableUpload;
            State.LoadLicense(LicenseCapabilities, allowedUpload);
            Ribbon.Load(AppTitle, LicenseCapabilities);
            State.RestrictAddInRibbon(Ribbon);
        }

        /// <summary>
        /// The label store receives a delegate that fetches the requested codes with no connection
        /// name in the user's language. A failure is only logged, so Initialize still goes on to
        /// Enable.
        /// </summary>
        private void LoadLabels(IAtlasClientService client)
        {
            try
            {
                AtlasLabel.Instance.UpdateLabel(codes => client.GetLabelsByLanguage((string?)null, codes.ToList(), client.UserLanguage(null)));
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Unexpected exception when updating labels", e);
            }
        }

        /// <summary>
        /// If loading fails, empty default settings are used instead.
        /// </summary>
        private void LoadUserSettings()
        {
            try
            {
                UserSettings = IO.LoadUserSettings();
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Failed to load user settings during initialization", e);
                UserSettings = new AtlasUserSettings();
            }
            
            try
            {
                // The guard makes OnApplicationStateChanged return early while State is updated;
                // the finally block clears it even when the assignment throws.
                IsLoadingUserSettings = true;
                State.IsShowSystemNames = UserSettings.IsShowSystemNames;
            }
            catch (Exception e)
            {
                AtlasEventLog.Write("Failed to load user settings into state during initialization", e);
            }
            finally
            {
                IsLoadingUserSettings = false;
            }
        }

        /// <summary>
        /// Uses the current workspace's title, or the last saved title if there is no current
        /// workspace, and matches it with a case-sensitive Equals. Example: with no current
        /// workspace, saved title "Finance" and loaded "Sales", "Finance", Finance is chosen.
        /// Without a match, the first workspace is chosen. Setting CurrentWorkspace also saves the
        /// settings.
        /// </summary>
        public void LoadWorkspaces()
        {
            var currentTitle = CurrentWorkspace?.Title ?? UserSettings.LastActiveWorkspaceTitle;
            var workspaces = IO.LoadWorkspaces();
            
            Workspaces.Clear();
            Workspaces.AddRange(workspaces);
            
            var workspace = CurrentWorkspace;
            if (!string.IsNullOrEmpty(currentTitle))
            {
                workspace = Workspaces.FirstOrDefault(item => item.Title.Equals(currentTitle));
            }
            CurrentWorkspace = workspace ?? Workspaces.FirstOrDefault();
        }

        public LicTypeAccessVisibility? LicenseCapabilities { get; set; }
        /// <summary>
        /// Rebuilt from the service on every read, so each GetService call also fetches all data
        /// connections again.
        /// </summary>
        public List<ServiceViewModel> Services => LoadAtlasServices();
        public IAtlasIO IO => _io;

        private List<ServiceViewModel> LoadAtlasServices()
        {
            var services = Client.DataConnections()
                .Select(service => ServiceViewModel.CreateService(service))
                .ToList();
            return services;
        }

        /// <summary>
        /// Looks up the table as an entity first and falls back to a view of the same name. The
        /// cache is only read elsewhere: this method writes to it only for a non-null result with
        /// refresh set, so a refreshed entity replaces what EntityByName would return.
        /// </summary>
        public Entity? Entity(string connection, string tableName, bool refresh = false)
        {
            if (string.IsNullOrEmpty(connection))
            {
                throw new Exception("Connection name cannot be empty");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new Exception("Table name cannot be empty");
            }

            var key = connection + "\0" + tableName;
            var entity = Client.Entity(connection, tableName, refresh);
            if (entity == null)
            {
                entity = Client.View(connection, tableName, refresh); // try to get from view
            }
            if (refresh && entity != null)
            {
                if (_entityCache.ContainsKey(key))
                {
                    _entityCache[key] = entity;
                }
                else
                {
                    _entityCache.Add(key, entity);
                }
            }
            return entity;
        }

        /// <summary>
        /// The core's busy and event-suppression scope covers the service call and ends when the
        /// method returns.
        /// </summary>
        public List<Entity> EntityList(string connection)
        {
            using var _ = Core.BusyAndDisableEventsScope();
            return Client.EntityList(connection);
        }

        /// <summary>
        /// The cache is checked first. Service failures are rethrown with the table and connection
        /// names added. Null results and system views are never cached, so those are fetched from
        /// the service on every call.
        /// </summary>
        public Entity? EntityByName(string connection, string tableName)
        {
            if (string.IsNullOrEmpty(connection))
            {
                throw new Exception("Connection name cannot be empty");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new Exception("Table name cannot be empty");
            }

            var key = connection + "\0" + tableName;
            if (!_entityCache.TryGetValue(key, out var entity))
            {
                try
                {
                    entity = Client.EntityByName(connection, tableName);
                }
                catch (Exception e)
                {
                    throw new Exception("Exception in EntityByName '" + tableName + "'(" + connection + ")", e);
                }
                if (entity != null && entity.DsType != DataSourceType.SYSTEMVIEW)
                    _entityCache[key] = entity;
            }

            return entity;
        }
        
        /// <summary>
        /// The cache key includes the field name. A main table whose name equals the requested
        /// table, compared case-insensitively, is turned into null. That null is cached too:
        /// TryGetValue then succeeds with a null value, so later calls with the same names return
        /// null without asking the service.
        /// </summary>
        public Entity? MainTable(string connectionName, string tableName, string fieldName)
        {
            if (string.IsNullOrEmpty(connectionName))
            {
                throw new Exception("Connection name cannot be empty");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new Exception("Table name cannot be empty");
            }

            if (string.IsNullOrEmpty(fieldName))
            {
                throw new Exception("Field name cannot be empty");
            }

            var key = connectionName + "\0" + tableName + "\0" + fieldName;
            if (!_entityCache.TryGetValue(key, out var entity))
            {
                entity = Client.MainTable(connectionName, tableName, fieldName);
                if(entity != null && string.Equals(entity.GetName(), tableName, StringComparison.InvariantCultureIgnoreCase))
                {
                    entity = null;
                }

                _entityCache[key] = entity;
            }

            return entity;
        }

        /// <summary>
        /// The title is made unique before insertion, so an existing content name is never reused.
        /// </summary>
        public void InsertField(string contentTitle)
        {
            contentTitle = GetUniqueContentName(contentTitle);
            Core.InsertField(contentTitle);
        }

        /// <summary>
        /// The resolver decides uniqueness only through the core's existence check for content
        /// names.
        /// </summary>
        public string GetUniqueContentName(string contentName)
        {
            return new UniqueNameResolver
            {
                ContentNameExists = cName => Core.ContentNameExists(cName)
            }.GetUniqueContentName(contentName, true);
        }

        public List<UploadQuery> GetUploadQueries()
        {
            return AtlasAddIn.DocumentQueryManager.GetUploadQueries();
        }

        public void InsertUploadQuery(UploadQuery query)
        {
            AtlasAddIn.DocumentQueryManager.SaveUploadQuery(query);
        }

        public void DeleteBatchTask(BatchTask task)
        {
            AtlasAddIn.DocumentQueryManager.DeleteBatchTask(task);
        }

        public List<BatchTask> GetBatchTasks()
        {
            return AtlasAddIn.DocumentQueryManager.GetBatchTasks();
        }

        public void SaveBatchTask(BatchTask task)
        {
            AtlasAddIn.DocumentQueryManager.SaveBatchTask(task);
        }
        /* Rename any control */

        public bool RenameControl(string oldName, string newName)
        {
            // Returns false and changes nothing if the name is empty, contains a character outside
            // letters, digits and underscore, or is already used by content. The busy scope starts
            // only after the empty check.
            if (string.IsNullOrEmpty(newName))
            {
                return false;
            }
            using var busyScope = AtlasBusyScope();
            if (_invalidContentName.Match(newName).Success)
            {
                return false;
            }
            if (Core.ContentNameExists(newName))
            {
                return false;
            }
            // Updates run in this order: add-in, saved query, projects, the control itself, and
            // finally the references held by every document query.
            AtlasAddIn.OnRenameControl(oldName, newName);
            AtlasAddIn.DocumentQueryManager.RenameSavedQuery(oldName, newName);
            AtlasAddIn.DocumentQueryManager.RenameProjects(oldName, newName);
            Core.RenameControlName(oldName, newName);
            UpdateReferencesInDocumentQueries(oldName, newName);
            return true;
        }

        /// <summary>
        /// Always returns true; the add-in is notified before the saved query is removed.
        /// </summary>
        public bool DeleteControl(string controlName)
        {
            using var busyScope = AtlasBusyScope();
            AtlasAddIn.OnDeleteControl(controlName);
            AtlasAddIn.DocumentQueryManager.DeleteQuery(controlName);
            return true;
        }

        /// <summary>
        /// Starting from an empty IQuery array lets saved queries, upload queries and batch tasks
        /// be concatenated as one IQuery sequence. Each type gets its own save callback for
        /// rewritten queries.
        /// </summary>
        private void UpdateReferencesInDocumentQueries(string oldName, string newName)
        {
            var documentManager = AtlasAddIn.DocumentQueryManager;
            var queries = documentManager.GetSavedQueries();
            var uploadQueries = documentManager.GetUploadQueries();
            var batchTasks = documentManager.GetBatchTasks();

            var allQueries = new IQuery[0]
                .Concat(queries)
                .Concat(uploadQueries)
                .Concat(batchTasks);
                
            ReferenceOperations.UpdateReferencesInQueries(
                oldName,
                newName,
                allQueries,
                documentManager.SaveQuery,
                documentManager.SaveUploadQuery,
                documentManager.SaveBatchTask);
        }

        /// <summary>
        /// Upload queries are deleted by their title, not by object.
        /// </summary>
        public void DeleteUploadQuery(UploadQuery query)
        {
            AtlasAddIn.DocumentQueryManager.DeleteUploadQuery(query.Title);
        }

        /// <summary>
        /// Changed only through AtlasControllerBusyScope.
        /// </summary>
        private bool IsBusy { get; set; }
        /// <summary>
        /// Records the query as the selection in State and notifies the active document's panes;
        /// null clears the selection.
        /// </summary>
        public void SetActiveQuery(ClientQuery? query)
        {
            State.QueryInSelection = query;
            ActiveNavigation?.OnQueryInserted(query);
        }

        /// <summary>
        /// Errors in the result are turned into an exception by RaiseException, caught and shown to
        /// the user. The result, errors included, is still returned, and a failure before the run
        /// returns an empty result.
        /// </summary>
        public AddInRunQueryResult InsertQuery(RunQueryParameter runParameter)
        {
            var runResult = new AddInRunQueryResult();
            try
            {
                var runner = AtlasAddIn.GetQueryRunner();
                runResult = RunQuery(runner, runParameter);
                if (runResult.HasErrors)
                {
                    runResult.RaiseException();
                }
            }
            catch (Exception e)
            {
                View.ShowErrorMessage("Failed to insert report", e);
            }

            return runResult;
        }

        /// <summary>
        /// When another busy operation is running, this returns a new empty result without running
        /// anything. Otherwise the parameter is switched to insert mode and the run happens inside
        /// a busy scope.
        /// </summary>
        public AddInRunQueryResult RunQuery(AddInRunQueryBase runner, RunQueryParameter runParameter)
        {
            var runResult = new AddInRunQueryResult();
            if (!IsBusy)
            {
                using var busyScope = AtlasBusyScope();
                runResult = runner.Run(runParameter.SetInsert());
            }
            return runResult;
        }

        private void OnShowDataTab() => OnShowDataInspector(false);

        private void OnShowFilterTab() => OnShowDataInspector(true);

        /// <summary>
        /// Reading Client calls the factory, so a failing service here also disables the add-in.
        /// Only the first query at the current selection is inspected.
        /// </summary>
        private void OnShowDataInspector(bool isFilterTabActive)
        {
            try
            {
                if (Client != null && ActiveNavigation != null)
                {
                    var query = AtlasAddIn.GetQueriesAtSelection(Core.GetActiveSelection()).FirstOrDefault();
                    InspectQuery(query, isFilterTabActive);
                }
            }
            catch (Exception e)
            {
                View.ShowErrorMessage("Failed to show the inspector", e);
            }
        }

        /// <summary>
        /// The selection state is updated even when the query is null, which clears it; the
        /// inspector opens only for a non-null query.
        /// </summary>
        public void InspectQuery(ClientQuery? query, bool isFilterTabActive)
        {
            State.QueryInSelection = query;
            if (query != null)
            {
                var option = new ShowInspectorOption(true, true) { ActiveTab = isFilterTabActive ? InspectorTab.Filter : InspectorTab.Data, IsSnippet = false };
                ActiveNavigation.ShowInspector(query, option);
            }
        }

        private void OnShowStyleInspector()
        {
            try
            {
                ActiveNavigation?.ShowStyleInspector();
            }
            catch (Exception e)
            {
                View.ShowErrorMessage("Failed to show style inspector", e);
            }
        }

        /// <summary>
        /// Each document keeps its own PanesNavigation in its Context, created on first access. Any
        /// other object already in Context is replaced. Without an active document, the result is
        /// null.
        /// </summary>
        public IAtlasPanes? ActiveNavigation
        {
            get
            {
                var doc = Core.ActiveDocument;
                if (doc != null)
                {
                    if (!(doc.Context is PanesNavigation startupNavigation))
                    {
                        doc.Context = startupNavigation = new PanesNavigation(this, doc);
                    }
                    return startupNavigation;
                }
                return null;
            }
        }

        public IQueryResult RunUnionQuery(UnionQuery unionQuery)
        {
            return Client.RunUnionQuery(unionQuery, true);
        }
        public List<int>? ResolveEnum(string connectionName, List<string> enumValues, string enumType)
        {
            return Client.ResolveEnum(connectionName, enumValues, enumType);
        }

        public Dictionary<string, string>? GetLabelsByLanguage(string connectionName, IEnumerable<string> labelIdentifier, string language)
        {
            return Client.GetLabelsByLanguage(connectionName, labelIdentifier.ToList(), language);
        }

        /// <summary>
        /// Takes the first value of the returned dictionary, so an empty result makes First throw
        /// InvalidOperationException.
        /// </summary>
        private string GetLabelByLanguage(string connectionName, string labelIdentifier, string language)
        {
            return GetLabelsByLanguage(connectionName, new[] { labelIdentifier }, language).Values.First();
        }

        /// <summary>
        /// Ribbon handler; does nothing when no document is active and shows errors instead of
        /// propagating them.
        /// </summary>
        private void OnShowBatch()
        {
            try
            {
                ActiveNavigation?.ShowBatchHub();
            }
            catch (Exception e)
            {
                View.ShowErrorMessage("Unexpected error when showing Batch", e);
            }
        }

        /// <summary>
        /// Ribbon handler for uploads, with the same null-document and error handling as the batch
        /// handler.
        /// </summary>
        private void OnShowUpload()
        {
            try
            {
                ActiveNavigation?.ShowUploadHub();
            }
            catch (Exception e)
            {
                View.ShowErrorMessage("Unexpected error when showing Uploads", e);
            }
        }

        private void OnShowNavigation()
        {
            ActiveNavigation?.ShowNavigation();
        }

        /// <summary>
        /// Callers hold the returned scope with a using statement so that IsBusy is restored when
        /// they leave.
        /// </summary>
        private AtlasControllerBusyScope AtlasBusyScope()
        {
            return new AtlasControllerBusyScope(this);
        }

        /// <summary>
        /// The previous value is restored on dispose instead of false, so nested scopes keep the
        /// controller busy until the outermost one ends. Example: the outer scope saves false and
        /// sets true, the inner scope saves true, and only the outer dispose clears the flag.
        /// </summary>
        private class AtlasControllerBusyScope : IStateScope
        {
            private readonly bool _initialValue;
            internal AtlasControllerBusyScope(AtlasController atlas)
            {
                Atlas = atlas;
                _initialValue = Atlas.IsBusy;
                Atlas.IsBusy = true;
            }

            public void Dispose()
            {
                Atlas.IsBusy = _initialValue;
            }

            private AtlasController Atlas { get; }
        }

        /// <summary>
        /// Drops from the host are forwarded to the drag behaviour, which was created with this
        /// controller and tracks the snippet between begin, drop, end and cancel.
        /// </summary>
        private void OnDropSnippet(IDropInfo dropInfo)
        {
            _snippetDragState.OnAppDrop(dropInfo);
        }

        public void BeginDragSnippet(AtlasSnippet snippet)
        {
            _snippetDragState.OnDragBegin(snippet);
        }

        public void EndDragSnippet()
        {
            _snippetDragState.OnDragEnd();
        }

        public void CancelDragSnippet()
        {
            _snippetDragState.OnDragCancelled();
        }

        /// <summary>
        /// Returns null when no document is active. After import, the callback saves the snippet's
        /// uploads and batch tasks, then opens the inspector on its first client query with the
        /// snippet flag set.
        /// </summary>
        public AtlasSnippet? ImportSnippet(AtlasSnippet snippet)
        {
            AtlasSnippet? result = null; 
            if (ActiveNavigation != null)
            {
                Action<IList<IQuery>> importCallback = query =>
                {
                    ImportUploadsAndBatchTasks(query);
                    var queryClient = query.OfType<ClientQuery>().FirstOrDefault();
                    if (queryClient != null)
                    {
                        var option = new ShowInspectorOption(true, true) { ActiveTab = InspectorTab.Data, IsSnippet = true };
                        ActiveNavigation.ShowInspector(queryClient, option);
                    }
                };

                result = CreateImportBehaviour(importCallback).Import(this, snippet);
            }
            return result;
        }

        /// <summary>
        /// Upload queries are saved before batch tasks; other query types in the list are ignored.
        /// </summary>
        public void ImportUploadsAndBatchTasks(IList<IQuery> queries)
        {
            foreach (var upload in queries.OfType<UploadQuery>())
            {
                InsertUploadQuery(upload);
            }

            foreach (var task in queries.OfType<BatchTask>())
            {
                SaveBatchTask(task);
            }
        }

        /// <summary>
        /// The behaviour checks names against document content and the existing uploads and batch
        /// tasks. Invalid data sources in the snippet open the fix dialog through the verification
        /// view model.
        /// </summary>
        public ImportSnippetBehaviour CreateImportBehaviour(Action<IList<IQuery>> importCallback)
        {
            var behaviour = new ImportSnippetBehaviour(Core.ContentNameExists, GetUploadQueries, GetBatchTasks, importCallback);
            var viewModel = new VerifyConnectionViewModelHost(this).Create();
            viewModel.ShowFixConnectionCallback = verifyViewModel => ShowVerifyConnectionDialog(verifyViewModel, AtlasLabel.Instance.FixDataSource, AtlasLabel.Instance.OneOrMoreInvalidDataSources);
            behaviour.VerifyConnection = viewModel;
            return behaviour;
        }

        /// <summary>
        /// The dialog view model wraps the verification model with the given title and subtitle,
        /// and the view shows it as a popup.
        /// </summary>
        public void ShowVerifyConnectionDialog(VerifyConnectionViewModel verifyViewModel, string title, string subTitle)
        {
            var host = new VerifyConnectionDialogViewModel(verifyViewModel) { Title = title, Subtitle = subTitle };
            View.ShowPopup(host.GetDialogParameter());
        }

        /// <summary>
        /// Matches by EqualsConnection against a freshly loaded list of services.
        /// </summary>
        public ServiceViewModel? GetService(string connectionName)
        {
            return Services.FirstOrDefault(item => item.EqualsConnection(connectionName));
        }

        public void SaveQuery(string contentControlTitle, ClientQuery query)
        {
            AtlasAddIn.DocumentQueryManager.SaveQuery(contentControlTitle, query);
        }

        public ApplicationState State { get; set; }
        private IWorkspace? _currentWorkspace;
        /// <summary>
        /// Every non-null assignment saves the user settings with the new title; assigning null
        /// keeps the previously saved title.
        /// </summary>
        public IWorkspace? CurrentWorkspace
        {
            get => _currentWorkspace;
            set
            {
                _currentWorkspace = value;
                if (value != null)
                {
                    UserSettings.LastActiveWorkspaceTitle = value.Title;
                    IO.SaveUserSettings(UserSettings);
                }
            }
        }
        
        /// <summary>
        /// The passed object is renamed in place, and the old entry is deleted before the renamed
        /// one is saved. References are rewritten only when no content control still has the old
        /// name, so a control sharing that name keeps its references. Panes are refreshed last.
        /// </summary>
        public void RenameParameter(DocumentParameter parameter, string newName)
        {
            var oldName = parameter.Name;
            parameter.Name = newName;
            AtlasAddIn.DocumentQueryManager.DeleteParameter(oldName);
            AtlasAddIn.DocumentQueryManager.SaveParameter(parameter);
            if (Core.GetControlNames().All(c => !c.Equals(oldName)))
            {
                UpdateReferencesInDocumentQueries(oldName, newName);
            }
            if (ActiveNavigation != null)
            {
                ActiveNavigation.OnSelectionChanged();
            }
        }

        /// <summary>
        /// Every "=" is removed and null becomes empty, e.g. "=Total" is checked as "Total". The
        /// resolver only checks whether the reference exists and does not compute values.
        /// </summary>
        public bool IsReferenceExist(string referenceName)
        {
            var parameter = new ResolveControlParameter((referenceName ?? string.Empty).Replace("=", ""), false, true, false) { IsCheckExistOnly = true };
            return Core.GetReferenceResolver().GetControlValues(parameter).IsResolved;
        }
        /// <summary>
        /// Gets it original label from a connection for column,query,table customLabel.
        /// This method can be register in serialization to get new label from connection.
        /// (if column or table name changed from server after document is registered)
        /// </summary>
        public string ResolveColumnLabel(string connectionName, string customLabel)
        {
            // The label lookup used here throws if the service returns no label.
            return ResolveQueryFromEntity.ResolveColumnLabel(connectionName, customLabel, GetLabelByLanguage);
        }

        public void ResolveQueryColumnLabels(ClientQuery query)
        {
            // A connection counts as valid when the service returns a data connection for it;
            // entities come from the cached EntityByName.
            ResolveQueryFromEntity.ResolveQueryColumnLabels(query, EntityByName, GetLabelByLanguage, (connection) => Client.GetDataConnection(connection) != null);
        }

        /// <summary>
        /// A blank title becomes an empty base name before the unique-name check.
        /// </summary>
        public string GetUniqueOutputNameForQuery(ClientQuery query)
        {
            var baseName = query.ContentControlTitle;
            if (string.IsNullOrWhiteSpace(baseName))
            {
                baseName = string.Empty;
            }
            return GetUniqueContentName(baseName);
        }

        /// <summary>
        /// Follows values of the form "=Name" from parameter to parameter and returns the last one
        /// reached. Example: A "=B", B "=C", C "5" returns C. Names already followed stop a cycle:
        /// A "=B", B "=A" returns A's parameter on its second visit. A missing link returns null.
        /// </summary>
        public DocumentParameter? ResolveParameter(string controlName)
        {
            
            var manager = AtlasAddIn.DocumentQueryManager;
            DocumentParameter? param = null;
            var checkedName = new HashSet<string>();
            if (manager != null)
            {
                do
                {
                    param = manager.GetParameter(controlName);
                    if (param != null)
                    {
                        var value = (param.Value ?? "").ToString();
                        if (value.StartsWith("="))
                        {
                            var nextParam = value.Substring(1);
                            if (checkedName.Contains(nextParam))
                            {
                                break;
                            }
                            controlName = nextParam;
                            checkedName.Add(nextParam);
                        }
                    }
                }
                while (param != null && param.Value is string && ((string)param.Value).StartsWith("="));
            }

            return param;
        }

        /// <summary>
        /// The setter acts only on a real change, running Enable or Disable; Initialize and
        /// Shutdown set the field directly.
        /// </summary>
        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    if (value)
                    {
                        Enable();
                    }
                    else
                    {
                        Disable();
                    }
                }
            }
        }

        /// <summary>
        /// After the first call the result is cached. A failed load is cached as an empty
        /// Documentation object and is not retried.
        /// </summary>
        private Documentation? Documentation { get; set; }
        public Documentation GetDocumentation()
        {
            if (Documentation == null)
            {
                try
                {
                    Documentation = IO.GetDocumentation();
                }
                catch (Exception e)
                {
                    AtlasEventLog.Write("Failed to load Atlas documentations", e);
                }
                if (Documentation == null)
                {
                    Documentation = new Documentation();
                }
            }

            return Documentation;
        }

        /// <summary>
        /// Saved queries marked refresh-on-open are loaded into a dependency graph, taken in its
        /// sorted order and combined with the add-in's master-detail flag into a RefreshParameter,
        /// and refreshed through RefreshQueries. Exceptions are shown to the user rather than thrown
        /// back to the host.
        /// </summary>
        private void OnDocumentOpened()
        {
            try
            {
                var manager = AtlasAddIn.DocumentQueryManager;
                if (manager != null)
                {
                    var saved = manager.GetSavedQueries();
                    var graph = AtlasAddIn.CreateQueryDependencyGraph();
                    graph.Load(saved.Where(query => query.IsRefreshOnOpen));
                    var param = new RefreshParameter(graph.GetSortedQueries().ToList(), AtlasAddIn.IsMasterDetailRefreshSupported, false);
                    RefreshQueries(param).RaiseException();
                }
            }
            catch (Exception e)
            {
                View.ShowErrorMessage("Exception while handling document opened event", e);
            }
        }

        /// <summary>
        /// Runs the queries in the given order through the query runner, each as a refresh, inside
        /// one busy scope; unless IsContinueOnError is set, the first failing query stops the rest.
        /// </summary>
        public AddInRunQueryResult RefreshQueries(RefreshParameter parameter)
        {
            var result = new AddInRunQueryResult();
            var runner = AtlasAddIn.GetQueryRunner();
            runner.IsContextualResolve = parameter.IsContextualResolve;
            using var busyScope = AtlasBusyScope();
            foreach (var query in parameter.Queries)
            {
                result.Merge(runner.Run(new RunQueryParameter(query, parameter.IsForceRefresh ? CacheRunMode.Rebuild : CacheRunMode.Auto)));
                if (result.HasErrors && !parameter.IsContinueOnError) break;
            }
            return result;
        }

        /// <summary>
        /// Each call builds new upload logic on a new host that wraps this controller.
        /// </summary>
        public AddInUploadLogic GetUploadLogic()
        {
            return new AddInUploadLogic(new AddInUploadLogicHost(this));
        }
    }
}
