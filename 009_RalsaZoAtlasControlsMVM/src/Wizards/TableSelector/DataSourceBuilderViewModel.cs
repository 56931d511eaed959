/*
 * Lets the user pick one table or one stored snippet for a database connection and hands the
 * choice on. The constructor reads the saved list files and makes one of them the active
 * suggestion group. It then finds or creates that group's table list for the connection and may
 * preselect a table by name. Search, all-tables, busy and normal modes share one content slot,
 * ActiveView, which the ActiveViewState setter switches. Every change to a list is written back to
 * disk through OnSaveSuggestion. NextCommand ends the step: a table goes to CompletedCallback as a
 * NewDataSource, and a snippet goes to the controller's ImportSnippet.
 */
#region

using System;
using System.Linq;
using System.Windows.Input;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.DataSourceBrowser;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;
using RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager;

#endregion

namespace RalsaZo.Atlas.Controls.MVM.Wizards.TableSelector
{
    /// <summary>
    /// View model for one table-selection pane, tied to the connection it was built with; child
    /// nodes, search results and the all-tables view receive this instance and report back into it.
    /// </summary>
    public class DataSourceBuilderViewModel : ViewModelBase, IFocusSearchBoxCallback
    {
        private bool _isBusy;
        public bool IsBusy { get => _isBusy; set => Set(() => IsBusy, ref _isBusy, value); }

        #region Fields

        private HelpViewModel _Help;

        private DataSourceListNode _activeList;
        private SuggestionGroup _activeSuggestion;

        /// <summary>
        /// Set while OnSelectedTableChanged clears and sets selection flags, so any call that
        /// re-enters it during that work returns at once instead of recursing.
        /// </summary>
        private bool _isSettingSelection;

        #endregion

        #region Properties

        /// <summary>
        /// Filled only on demand by LoadAllEntities and stays empty until then;
        /// DeselectAllTableNodes also walks it.
        /// </summary>
        public List<TableNodeViewModel> AllEntities { get; } = new List<TableNodeViewModel>();

        public ObservableCollection<SuggestionGroup> SuggestionGroups { get; } =
            new ObservableCollection<SuggestionGroup>();

        public HelpViewModel Help
        {
            get { return _Help; }
            set { Set(() => Help, ref _Help, value); }
        }

        private ITableSelectorCallback Callback { get; set; }

        private DataSourceBuilderCallback CompletedCallback { get; set; }

        public DataSourceBusyMode BusyMode { get; set; }


        public ApplicationState State { get; set; }

        #endregion

        #region Ctor

        /// <summary>
        /// Order matters: Atlas must be set before Connection, whose setter loads help only when
        /// Atlas is non-null. Help must also be set before Connection, because the setter writes
        /// into it. Suggestions load after Connection, since they look up lists by Connection.Name.
        /// With a null callback, as in the design-time samples, none of this runs and ActiveList
        /// stays null.
        /// </summary>
        public DataSourceBuilderViewModel(ITableSelectorCallback callback, DataSourceBuilderCallback completedCallback,
            NewDataConnection connection, string tableName)
        {
            SearchResult = new SearchResultViewModel(this);
            AllTablesView = new AllTablesView(this);
            BusyMode = new DataSourceBusyMode();
            Callback = callback;
            CompletedCallback = completedCallback;
            if (Callback != null)
            {
                ActiveViewState = DataSourcePaneState.Normal;
                Atlas = Callback.Atlas;
                Help = HelpViewModel.Empty;
                State = Atlas.State;
                // Only the Service of the connection is kept; a null connection with a non-null
                // callback throws here.
                Connection = connection.Service;
                LoadLastUsedSuggestions();
                // Defaults to left when there is no task pane; otherwise it follows the pane's
                // current dock side.
                IsPaneDockLeft = true;
                var pane = Callback.GetTaskPane();
                if (pane != null) IsPaneDockLeft = pane.Dock == PaneDock.Left;
            }

            // Preselection uses an exact, case-sensitive name match against the active list only;
            // a name found only in the all-tables view is not selected.
            if (!string.IsNullOrEmpty(tableName) && ActiveList != null && ActiveList.TableNodes != null)
            {
                var pre = ActiveList.TableNodes.FirstOrDefault(node => node.Name.Equals(tableName));
                if (pre != null)
                {
                    SelectedItem = pre;
                    pre.SetIsSelected(true);
                }
            }
        }

        #endregion

        #region Command Methods

        public bool IsEntitiesLoaded { get; set; }

        /// <summary>
        /// Rebuilds the list from the controller on every call: it clears first, so calling it
        /// twice never duplicates entries. It needs Atlas and Connection to be set.
        /// </summary>
        public void LoadAllEntities()
        {
            AllEntities.Clear();
            AllEntities.AddRange(Atlas.EntityList(Connection.Name)
                .Select(e => new TableNodeViewModel(this, e)));
            IsEntitiesLoaded = true;
        }

        private void LoadLastUsedSuggestions()
        {
            // A null setting becomes "", which in practice matches no titled group, so
            // LoadSuggestions falls back to the first group.
            var lastUsedSuggestion = Atlas.UserSettings.LastUsedSuggestionList ?? "";
            LoadSuggestions(lastUsedSuggestion);
        }

        #endregion

        #region Suggestion Methods

        /// <summary>
        /// Re-reads every list file from disk, which replaces all SuggestionGroups objects, then
        /// activates the group whose title matches case-insensitively. When no title matches it
        /// uses the first group, and First throws InvalidOperationException when no list files
        /// exist.
        /// </summary>
        private void LoadSuggestions(string suggestionTitle)
        {
            LoadSuggestionList(Atlas.IO.GetDataSourceListFiles());
            var sug = SuggestionGroups.FirstOrDefault(item =>
                          item.Title.Equals(suggestionTitle, StringComparison.InvariantCultureIgnoreCase))
                      ?? SuggestionGroups.First();
            LoadSuggestionTables(sug);
            // Seeding runs only for the default group, and only while its list for this connection
            // is still empty, so an emptied custom list is never refilled.
            if (ActiveList != null && !ActiveList.TableNodes.Any() && ActiveList.Suggestion.IsDefault)
                ImportDataSourceList();
        }

        /// <summary>
        /// Seeds the active list from the data source list files saved for this connection, using
        /// the first file that loads and has entries.
        /// </summary>
        private void ImportDataSourceList()
        {
            // Files that fail to load (null) or hold no entries are skipped. For example, if the
            // first file is empty and the second has three tables, the second is used.
            var ds = Atlas.UserSettings.DataSource.GetDataSourceListFilenames(Connection.Name)
                .Select(f => Atlas.IO.LoadDataSourceList(f))
                .FirstOrDefault(list => list != null && list.DataSources.Any());
            if (ds != null)
                foreach (var item in ds.DataSources)
                {
                    var entity = Atlas.EntityByName(Connection.Name, item.Name);
                    AddEntityToList(entity, ActiveList);
                }
        }

        /// <summary>
        /// Adds one node to the list and saves the list at once, so a caller that adds several
        /// tables writes the file once per table.
        /// </summary>
        private TableNodeViewModel AddEntityToList(global::RalsaZo.Atlas.Common.Metadata.Entity entity, DataSourceListNode list)
        {
            var node = list.AddEntity(this, entity);
            // A missing entity still yields a node, but it is disabled, so NextCommand and
            // OnBrowseTable refuse it.
            node.IsEnabled = entity != null;
            OnSaveSuggestion(list);
            return node;
        }


        #region ActiveList

        public DataSourceListNode ActiveList
        {
            get { return _activeList; }
            set { Set(() => ActiveList, ref _activeList, value); }
        }

        #endregion

        /// <summary>
        /// Makes the group active, records it as the last used list, then finds or creates its
        /// table list for the current connection. The list is created empty with the connection's
        /// platform when the group has none yet.
        /// </summary>
        private void LoadSuggestionTables(SuggestionGroup suggestion)
        {
            if (suggestion != null)
            {
                ActiveSuggestion = suggestion;
                // User settings are saved on every switch, so the choice survives a restart even
                // if the wizard is cancelled.
                Atlas.UserSettings.LastUsedSuggestionList = suggestion.Title;
                Atlas.IO.SaveUserSettings(Atlas.UserSettings);
                ActiveList = ActiveSuggestion.GetConnectionTables(Connection.Name);
                if (ActiveList == null)
                    ActiveList = ActiveSuggestion.AddConnectionTableList(Connection.Name,
                        Connection.DataPlatform);
                ActiveList.UpdateNodes(this, Connection.Name, Atlas);
                // An empty property name tells WPF bindings that every property on this object
                // changed, which refreshes all list-dependent bindings at once.
                RaisePropertyChanged(string.Empty);
            }
        }

        #region ActiveSuggestion

        public SuggestionGroup ActiveSuggestion
        {
            get { return _activeSuggestion; }
            set
            {
                Set(() => ActiveSuggestion, ref _activeSuggestion, value);
                RaisePropertyChanged(() => ActiveSuggestionSelection);
            }
        }

        /// <summary>
        /// Binding target for the group picker. Setting it reloads by title instead of storing the
        /// value. ActiveSuggestion then ends up as a freshly read group object with the same title,
        /// not the instance the picker passed in.
        /// </summary>
        public SuggestionGroup ActiveSuggestionSelection
        {
            get { return ActiveSuggestion; }
            set
            {
                if (ActiveSuggestion != value)
                {
                    // A null choice changes nothing but still raises the change event, so the
                    // picker snaps back to the current group.
                    if (value != null)
                        LoadSuggestions(value.Title);
                    RaisePropertyChanged();
                }
            }
        }

        #endregion

        /// <summary>
        /// Each entry in the collection becomes one group, titled by its key; the collection's
        /// order is the order shown.
        /// </summary>
        private void LoadSuggestionList(DataSourceListCollection files)
        {
            SuggestionGroups.Clear();
            foreach (var kvp in files)
            {
                string title = kvp.Key;
                var sug = new SuggestionGroup(kvp.Value)
                {
                    Title = title
                };
                SuggestionGroups.Add(sug);
            }
        }

        #endregion

        #region Atlas

        public IAtlasController Atlas { get; set; }

        #endregion

        #region Connection

        private ServiceViewModel _connection;

        /// <summary>
        /// Setting a non-null connection also reloads Help for its data platform and titles it with
        /// the connection name. Without Atlas, only the field is stored.
        /// </summary>
        public ServiceViewModel Connection
        {
            get { return _connection; }
            set
            {
                _connection = value;
                if (value != null)
                {
                    var service = value.DataPlatform;
                    var configName = value.Name;
                    if (Atlas != null)
                    {
                        // The documentation is looked up by the platform's enum name. A missing or
                        // empty entry still calls LoadHelp, with null in place of service help.
                        var help = Atlas.GetDocumentation()?.GetService(service.ToString());
                        if (help == null || help.IsEmpty())
                            HelpViewModelUtility.LoadHelp(Help, Atlas, null);
                        else
                            HelpViewModelUtility.LoadHelp(Help, Atlas, help);
                        Help.Title = configName;
                    }
                }
            }
        }

        #endregion

        #region TableNodes

        /// <summary>
        /// Called by a table node when its selection changes. It enforces a single selection across
        /// the suggestion list, all-tables list and search snippets. A node that is disabled or was
        /// just deselected is ignored, so SelectedItem keeps its previous value.
        /// </summary>
        public void OnSelectedTableChanged(TableNodeViewModel node)
        {
            if (_isSettingSelection) return;
            _isSettingSelection = true;
            // All nodes are cleared before the chosen one is set again, because
            // DeselectAllTableNodes also clears the node passed in.
            if (node.IsEnabled && node.IsSelected)
            {
                SelectedItem = node;
                DeselectAllTableNodes();
                foreach (var item in SearchResult.Snippets) item.SetIsSelected(false);
                node.SetIsSelected(true);
                // Makes WPF query CanExecute again, so NextCommand enables as soon as a valid
                // table is chosen.
                CommandManager.InvalidateRequerySuggested();
            }

            _isSettingSelection = false;
        }

        /// <summary>
        /// Clears selection on the active list and on the loaded entities. Nothing is cleared when
        /// there is no active list, including AllEntities.
        /// </summary>
        private void DeselectAllTableNodes()
        {
            if (ActiveList != null)
                foreach (var item in ActiveList.TableNodes.Concat(AllEntities))
                    item.SetIsSelected(false);
        }

        /// <summary>
        /// Hands a table straight to the query builder, for example on a double-click, bypassing
        /// NextCommand. The list is not saved first, and errors are shown instead of thrown.
        /// </summary>
        public void OnSetQueryDataSource(TableNodeViewModel dsNode)
        {
            if (dsNode != null)
                try
                {
                    SetQueryDataSource(dsNode);
                }
                catch (Exception exception)
                {
                    Atlas.View.ShowErrorMessage($"Failed to set table '{dsNode.Name}'", exception);
                }
        }

        /// <summary>
        /// A new command is built on each read. It saves the active list before acting, so a
        /// reordered or edited list is persisted even when the step completes. It can run only with
        /// a selection while not busy: a snippet is always accepted, and a table only when it is
        /// enabled.
        /// </summary>
        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            if (!IsBusy)
                            {
                                if (ActiveList != null)
                                    OnSaveSuggestion(ActiveList);

                                // SelectedItem may hold a table, a snippet or any other view
                                // model; anything else makes both casts null and the command does
                                // nothing.
                                var tableNode = SelectedItem as TableNodeViewModel;
                                var snippetNode = SelectedItem as SnippetNode;

                                if (tableNode != null)
                                {
                                    SetQueryDataSource(tableNode);
                                }
                                else if (snippetNode != null)
                                {
                                    Callback.Atlas.ImportSnippet(snippetNode.Snippet);
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            Atlas.View.ShowErrorMessage("An error has occurred.", exception);
                        }
                    },
                    () =>
                        SelectedItem != null && !IsBusy &&
                        (SelectedItem is SnippetNode ||
                         (SelectedItem is TableNodeViewModel && ((TableNodeViewModel)SelectedItem).IsEnabled))
                );
            }
        }

        private void SetQueryDataSource(TableNodeViewModel dsNode)
        {
            // The entity is looked up again by name from the controller, not taken from the node.
            // If it is not found, nothing is reported and the callback never fires.
            var entity = Atlas.EntityByName(Connection.Name, dsNode.Name);
            if (entity != null)
            {
                // Name and SystemLabel come from the metadata, while Label keeps the text shown on
                // the node.
                var dataSource = new NewDataSource
                {
                    Name = entity.GetName(),
                    Label = dsNode.Label,
                    SystemLabel = entity.GetLabel(),
                    DsType = entity.DsType
                };

                CompletedCallback(dataSource);
            }
        }

        /// <summary>
        /// Adds to the group that is active now and returns the pane to the normal list view.
        /// </summary>
        public void OnAddTableToSuggestions(TableNodeViewModel dataSource)
        {
            try
            {
                var list = ActiveList;
                AddTableToSuggestions(dataSource, list);
                ActiveViewState = DataSourcePaneState.Normal;
            }
            catch (Exception exception)
            {
                Atlas.View.ShowErrorMessage("Unexpected exception while adding table to suggestions", exception);
            }
        }

        #region ActiveView

        private object _activeView;

        public object ActiveView
        {
            get { return _activeView; }
            set { Set(() => ActiveView, ref _activeView, value); }
        }

        /// <summary>
        /// Each state maps to exactly one object shown in the content area: the builder itself for
        /// Normal, or the all-tables view, the search results or the busy indicator.
        /// </summary>
        public DataSourcePaneState ActiveViewState
        {
            get { return _activeViewState; }
            set
            {
                Set(() => ActiveViewState, ref _activeViewState, value);
                switch (value)
                {
                    case DataSourcePaneState.Normal:
                        ActiveView = this;
                        break;
                    case DataSourcePaneState.AllTables:
                        ActiveView = AllTablesView;
                        break;
                    case DataSourcePaneState.SearchResult:
                        ActiveView = SearchResult;
                        break;
                    case DataSourcePaneState.Busy:
                        ActiveView = BusyMode;
                        break;
                    default: throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        #endregion

        /// <summary>
        /// Duplicates are skipped by table name, so adding the same table twice leaves one node. A
        /// newly added node is selected; an existing one is left as it is.
        /// </summary>
        private void AddTableToSuggestions(TableNodeViewModel dataSource, DataSourceListNode list)
        {
            if (list != null && !list.ContainsTableNode(dataSource.Name))
            {
                var entity = dataSource.Entity;
                AddEntityToList(entity, list).IsSelected = true;
            }
        }


        /// <summary>
        /// Adds to any group, not only the active one, and creates that group's list for the
        /// current connection if it has none yet.
        /// </summary>
        public void OnAddTableToSuggestion(TableNodeViewModel dataSource, SuggestionGroup suggestion)
        {
            try
            {
                var list = suggestion.GetConnectionTables(Connection.Name);
                if (list == null)
                    list = suggestion.AddConnectionTableList(Connection.Name, Connection.DataPlatform);
                AddTableToSuggestions(dataSource, list);
            }
            catch (Exception exception)
            {
                Atlas.View.ShowErrorMessage(
                    $"Unexpected exception while adding table to suggestion '{suggestion.Title}'", exception);
            }
        }

        /// <summary>
        /// Asks the controller for the table's entity with the extra flag set; the returned entity
        /// is not used here.
        /// </summary>
        public void RefreshEntity(TableNodeViewModel dataSource)
        {
            Atlas.Entity(Connection.Name, dataSource.Name, true);
        }

        /// <summary>
        /// Opens a separate window showing the table's data, but only for an enabled node with a
        /// known connection. An entity that cannot be found is reported instead of opened.
        /// </summary>
        public void OnBrowseTable(TableNodeViewModel table)
        {
            try
            {
                if (Connection != null && table != null && table.IsEnabled)
                {
                    var context = new DataSourceBrowserViewModel();
                    var entity = Atlas.EntityByName(Connection.Name, table.Name);
                    if (entity != null)
                    {
                        context.BrowseDataSource(Atlas, Connection.Name, entity);
                        // The browse window is 640 by 480 and not docked beside the task pane.
                        var sdParam = ShowDialogParameter.CreateWindow(context)
                            .SetTitle("BROWSE TABLE")
                            .SetSize(640, 480)
                            .DockBesidePane(false);
                        Atlas.View.ShowPopup(sdParam);
                    }
                    else
                    {
                        Atlas.ShowErrorMessage($"Unable to browse '{table.Name}' ({Connection.Name}): Entity not found");
                    }
                }
            }
            catch (Exception exception)
            {
                Atlas.View.ShowErrorMessage($"An error has occurred while browsing ({table.Name})", exception);
            }
        }

        /// <summary>
        /// Removes the table by name from the active list, or from this connection's list in every
        /// group when removeFromAll is true. Groups that have no list for the connection are
        /// skipped. Each affected list is saved separately.
        /// </summary>
        public void RemoveTableFromList(TableNodeViewModel tableNode, bool removeFromAll = false)
        {
            if (tableNode != null)
                try
                {
                    var lists = removeFromAll
                        ? SuggestionGroups.Select(grp => grp.GetConnectionTables(Connection.Name))
                            .Where(list => list != null).ToList()
                        : new List<DataSourceListNode> { ActiveList };

                    foreach (var list in lists)
                    {
                        list.RemoveTable(tableNode.Name);
                        OnSaveSuggestion(list);
                    }
                }
                catch (Exception exception)
                {
                    Atlas.View.ShowErrorMessage($"Failed to remove table {tableNode.Name}", exception);
                }
        }

        /// <summary>
        /// Writes the list under its group's title. A failure is shown to the user and swallowed,
        /// so callers such as NextCommand carry on afterwards.
        /// </summary>
        private void OnSaveSuggestion(DataSourceListNode list)
        {
            try
            {
                Atlas.IO.SaveDataSourceList(list.Suggestion.Title, list.List);
            }
            catch (Exception exception)
            {
                Atlas.View.ShowErrorMessage(
                    $"An error occurred while saving the tables list for connection {Connection.Name}", exception);
            }
        }

        #endregion

        #region Search

        /// <summary>
        /// The search task is started without being awaited; SearchCommandExecute catches and
        /// reports its own errors.
        /// </summary>
        public RelayCommand SearchCommand
        {
            get
            {
                return new RelayCommand(() => { SearchCommandExecute().ConfigureAwait(false); },
                    SearchCommandCanExecute);
            }
        }

        /// <summary>
        /// Searching needs a non-empty search text, an active list and a connection, and is blocked
        /// while busy.
        /// </summary>
        private bool SearchCommandCanExecute()
        {
            return !IsBusy && ActiveList != null && !string.IsNullOrEmpty(SearchText) && Connection != null;
        }

        /// <summary>
        /// Text wrapped in double quotes is taken as an exact table name to add; anything else runs
        /// a normal search.
        /// </summary>
        public async Task SearchCommandExecute()
        {
            try
            {
                var text = SearchText;
                // Example: "CustTable" with its quotes becomes CustTable and is added directly. A
                // lone quote character passes both StartsWith and EndsWith, but its length is 1,
                // so it falls through to a normal search.
                if (text.StartsWith("\"") && text.EndsWith("\"") && text.Length >= 2)
                {
                    text = text.Substring(1, text.Length - 2);
                    await OnAddSearchTableAsync(text);
                    return;
                }

                try
                {
                    SearchResult.Search(text);
                }
                finally
                {
                    // Runs even when Search throws, so the pane still switches to the results
                    // view, or back to normal for empty text.
                    if (!string.IsNullOrEmpty(text))
                        ActiveViewState = DataSourcePaneState.SearchResult;
                    else
                        ActiveViewState = DataSourcePaneState.Normal;
                }
            }
            catch (Exception exception)
            {
                Atlas.View.ShowErrorMessage("Failed to search for '" + SearchText + "'", exception);
            }
        }

        /// <summary>
        /// Selects a table already in the active list without a server call. Otherwise it looks the
        /// name up on a background thread and adds it when found.
        /// </summary>
        private async Task OnAddSearchTableAsync(string tableName)
        {
            SearchResult.SearchText = tableName;
            try
            {
                // The local check ignores case, so custtable selects an existing CustTable node.
                var local = ActiveList.TableNodes.FirstOrDefault(node => node.Name.Equals(tableName, StringComparison.InvariantCultureIgnoreCase));
                if (local != null)
                {
                    local.IsSelected = true;
                    ActiveViewState = DataSourcePaneState.Normal;
                    return;
                }
                // IsBusy blocks SearchCommand and NextCommand until the continuation clears it.
                IsBusy = true;
                ActiveViewState = DataSourcePaneState.Busy;
                var busyCursor = Atlas.View.CreateBusyCursor();
                // The continuation runs on the UI scheduler, so adding the node and changing the
                // view state happen on the UI thread.
                await Task.Run(() =>
                    {
                        try
                        {
                            return Atlas.EntityByName(Connection.Name, tableName);
                        }
                        catch
                        {
                            // Any lookup failure is turned into null, so the user sees the same
                            // "not found" message as for a missing table.
                            return null;
                        }
                    })
                    .ContinueWith(t =>
                    {
                        try
                        {
                            // The cursor is released first, so it is cleared even if adding the
                            // node throws. The finally block always restores the normal view and
                            // clears IsBusy.
                            busyCursor.Dispose();
                            var entity = t.Result;
                            if (entity != null)
                                AddEntityToList(entity, ActiveList).IsSelected = true;
                            else
                                Atlas.View.ShowInfoMessage($"'{tableName}' was not found in {Connection.Name}");
                        }
                        catch (Exception exception)
                        {
                            Atlas.View.ShowErrorMessage($"An error occurred while attempting to add '{tableName}'",
                                exception);
                        }
                        finally
                        {
                            ActiveViewState = DataSourcePaneState.Normal;
                            IsBusy = false;
                        }
                    },
                        System.Threading.CancellationToken.None,
                        TaskContinuationOptions.AttachedToParent,
                        Atlas.Core.GetUIScheduler());
            }
            catch (Exception exception)
            {
                Atlas.View.ShowErrorMessage($"An error occurred while attempting to add '{tableName}'", exception);
            }
        }

        public IEnumerable<TableNodeViewModel> SortTables(IEnumerable<TableNodeViewModel> tableNodes)
        {
            return tableNodes;
        }

        public SearchResultViewModel SearchResult { get; set; }

        #endregion

        #region Management

        public RelayCommand ManageTableListCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        var mgr = new SuggestionsManagerViewModel(Atlas, Connection.Name, Connection.DataPlatform);
                        Callback.ShowPopup(ShowDialogParameter.CreateWindow(mgr)
                            .SetTitle("Manage List")
                            .SetHeight(500)
                            .CloseOnEscape(false));
                        LoadSuggestions(mgr.WorkingSuggestion?.Title);
                    }
                    catch (Exception exception)
                    {
                        Atlas.View.ShowErrorMessage("Unexpected error when trying to manage table lists", exception);
                    }
                });
            }
        }

        #endregion

        #region SearchText

        /// <summary>
        /// Stored on SearchResult, so both view models see the same text; a null value reads back
        /// as "".
        /// </summary>
        public string SearchText
        {
            get { return SearchResult.SearchText ?? ""; }
            set
            {
                SearchResult.SearchText = value;
                RaisePropertyChanged(() => SearchText);
            }
        }

        #endregion

        #region DragMoveCommand

        /// <summary>
        /// Reorders the active list from one position to another and saves it at once. The command
        /// is disabled while there is no active list.
        /// </summary>
        public RelayCommand<DragMoveParameter> DragMoveCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter>(move =>
                {
                    try
                    {
                        ActiveList.Move(move.From, move.To);
                        OnSaveSuggestion(ActiveList);
                    }
                    catch (Exception exception)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when moving tables", exception);
                    }
                }, move => ActiveList != null);
            }
        }


        #endregion

        #region Commands

        /// <summary>
        /// Reloads every entity from the controller on each use, then refreshes the all-tables view
        /// before showing it.
        /// </summary>
        public RelayCommand ShowAllTablesCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            LoadAllEntities();
                            AllTablesView.UpdateBindingSource();
                            ActiveViewState = DataSourcePaneState.AllTables;
                        }
                        catch (Exception exception)
                        {
                            Atlas.ShowErrorMessage("Failed to show all tables", exception);
                        }
                    });
            }
        }

        #endregion

        #region AllTablesView

        public AllTablesView AllTablesView { get; set; }

        #endregion

        #region SetSelectedItemCommand

        /// <summary>
        /// Any argument that is not a ViewModelBase clears the selection.
        /// </summary>
        public RelayCommand<object> SetSelectedItemCommand
        {
            get
            {
                return new RelayCommand<object>(obj =>
                {
                    try
                    {
                        SelectedItem = obj as ViewModelBase;
                    }
                    catch (Exception exception)
                    {
                        Atlas.View.ShowErrorMessage("Failed to set selected item.", exception);
                    }
                });
            }
        }

        #endregion

        #region SelectedItem

        private ViewModelBase _selectedItem;

        public ViewModelBase SelectedItem
        {
            get { return _selectedItem; }
            set { Set(() => SelectedItem, ref _selectedItem, value); }
        }

        /// <summary>
        /// Clears the text and both match lists, returns to the normal list, then puts focus back
        /// in the search box if a callback is set.
        /// </summary>
        public RelayCommand CancelSearchCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        SearchText = string.Empty;
                        SearchResult.LocalMatches.Clear();
                        SearchResult.ServerMatches.Clear();
                        ActiveViewState = DataSourcePaneState.Normal;
                        FocusSearchBoxCallback?.Invoke();
                    }
                    catch (Exception exception)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when canceling search", exception);
                    }
                });
            }
        }

        #endregion

        #region Snippets

        /// <summary>
        /// Clears table selections so that only the snippet stays chosen; NextCommand then imports
        /// the snippet.
        /// </summary>
        public void OnSnippetSelected(SnippetNode snippet)
        {
            SelectedItem = snippet;
            DeselectAllTableNodes();
        }

        #endregion

        #region FocusSearchResults

        public Action FocusSearchBoxCallback { get; set; }

        /// <summary>
        /// Exact, case-sensitive match in the active list only. Throws when the name is absent or,
        /// with no active list, on the null list.
        /// </summary>
        public void SelectTable(string tableName)
        {
            var result = ActiveList.TableNodes.FirstOrDefault(node => node.Name.Equals(tableName));
            if (result == null)
                throw new Exception($"Table '{tableName}' not in list");
            result.IsSelected = true;
        }

        #endregion

        #region TooltipStyle

        /// <summary>
        /// Set once in the constructor and false when there is no callback.
        /// </summary>
        public bool IsPaneDockLeft { get; }

        #endregion


        #region ActiveViewState

        private DataSourcePaneState _activeViewState;

        #endregion

        #region SAMPLE

        /// <summary>
        /// The samples below build instances for designers and previews without a controller or a
        /// connection.
        /// </summary>
        private static DataSourceBuilderViewModel CreateSample(bool hasTables = true)
        {
            return new SampleBuilder().CreateSample(hasTables);
        }

        public static DataSourceBuilderViewModel SampleNormal
        {
            get
            {
                try
                {
                    var vm = CreateSample();
                    vm.ActiveViewState = DataSourcePaneState.Normal;
                    return vm;
                }
                catch (Exception exception)
                {
                    throw new Exception("Sample failed:\r\n" + exception);
                }
            }
        }

        public static DataSourceBuilderViewModel SampleNoTables
        {
            get
            {
                try
                {
                    return CreateSample(false);
                }
                catch (Exception exception)
                {
                    throw new Exception("Sample failed:\r\n" + exception);
                }
            }
        }

        /// <summary>
        /// Each instance is indexed by a flag number to produce a search sample.
        /// </summary>
        public static SampleBuilder SampleSearch => new SampleBuilder();


        /// <summary>
        /// Replaces the all-tables view with one holding four fixed names on nodes that have no
        /// entity.
        /// </summary>
        public static DataSourceBuilderViewModel SampleAllTables
        {
            get
            {
                try
                {
                    var vm = CreateSample();
                    var allTables = new AllTablesView(vm);
                    var names = new[] { "CustTrans", "CustTable", "CurrencyTable", "CustGroup" };
                    allTables.BindingSource.AddRange(names.Select(name => new TableNodeViewModel(vm, null)
                    {
                        Name = name
                    }));
                    vm.AllTablesView = allTables;
                    vm.ActiveView = allTables;
                    return vm;
                }
                catch (Exception exception)
                {
                    throw new Exception("Sample failed:\r\n" + exception);
                }
            }
        }

        /// <summary>
        /// Builds a view model from nulls and then fills in a group, list, connection and tables by
        /// hand.
        /// </summary>
        public class SampleBuilder
        {
            public DataSourceBuilderViewModel CreateSample(bool hasTables = true)
            {
                // Null arguments skip the controller setup in the constructor, so the fields below
                // are assigned directly.
                var vm = new DataSourceBuilderViewModel(null, null, null, null);
                var suggestionGroup = new TableSuggestionList("Suggestions")
                {
                    new AtlasDataSourceList("LocalHost", DataPlatform.Unknown)
                };
                var sugCtrl = new SuggestionGroup(suggestionGroup);
                vm.ActiveSuggestion = sugCtrl;
                DataSourceListNode list = sugCtrl.ConnectionList[0];
                // Atlas is null here, so the Connection setter stores the value without loading
                // help.
                vm.Connection = ServiceBaseViewModel.CreateServiceSample("LocalHost", DataPlatform.Unknown);
                if (!sugCtrl.ConnectionList.Contains(list))
                    sugCtrl.ConnectionList.Add(list);
                vm.ActiveList = list;
                if (hasTables)
                    list.TableNodes.AddRange(new[]
                    {
                        new
                        {
                            name = "CustTrans",
                            label = "Customer transactions"
                        },
                        new
                        {
                            name = "CustTable",
                            label = "Customers"
                        },
                        new
                        {
                            name = "CurrencyTable",
                            label = "Currency"
                        }
                    }.Select(pair => new TableNodeViewModel(vm, null)
                    {
                        Name = pair.name,
                        Label = pair.label
                    }));
                vm.SuggestionGroups.Add(sugCtrl);
                vm.SuggestionGroups.Add(new SuggestionGroup(new TableSuggestionList("Marketing Team")));
                vm.SuggestionGroups.Add(new SuggestionGroup(new TableSuggestionList("Sales Team")));
                vm.SuggestionGroups.Add(new SuggestionGroup(new TableSuggestionList("Human Resources")));
                vm.SuggestionGroups.Add(new SuggestionGroup(new TableSuggestionList("Convergence")));
                if (hasTables)
                    list.TableNodes[0].IsSelected = true;
                return vm;
            }

            /// <summary>
            /// Starts from the normal sample and fills only the requested result kinds.
            /// </summary>
            public DataSourceBuilderViewModel CreateSampleSearch(bool haslocal = true, bool hasserver = true,
                bool hasSnippets = true)
            {
                var vm = CreateSample();
                vm.ActiveViewState = DataSourcePaneState.SearchResult;
                if (haslocal)
                {
                    vm.SearchResult.LocalMatches.Add(new TableNodeViewModel(vm, null)
                    {
                        Name = "CustTable"
                    });
                    vm.SearchResult.LocalMatches.Add(new TableNodeViewModel(vm, null)
                    {
                        Name = "CustGroup"
                    });
                }

                if (hasserver)
                {
                    vm.SearchResult.ServerMatches.Add(new TableNodeViewModel(vm, null)
                    {
                        Name = "CustTrans"
                    });
                    vm.SearchResult.ServerMatches.Add(new TableNodeViewModel(vm, null)
                    {
                        Name = "CurrencyCode"
                    });
                    vm.SearchResult.ServerMatches.Add(new TableNodeViewModel(vm, null)
                    {
                        Name = "ProjEmplTrans"
                    });
                }

                if (hasSnippets)
                {
                    vm.SearchResult.Snippets.Add(SnippetNode.CreateSample("Snippet 1",
                        SnippetPresentationType.Balance));
                    vm.SearchResult.Snippets.Add(SnippetNode.CreateSample("Snippet 2",
                        SnippetPresentationType.ReportSummary));
                }

                return vm;
            }

            /// <summary>
            /// Bit 0 of the flag enables local matches, bit 1 server matches and bit 2 snippets.
            /// For example, 5 (binary 101) gives local matches and snippets but no server matches.
            /// </summary>
            public DataSourceBuilderViewModel this[int flag]
            {
                get
                {
                    // A BitArray built from one int exposes its bits from the least significant
                    // up.
                    var bits = new BitArray(new[] { flag });
                    var vm = CreateSampleSearch(bits[0], bits[1], bits[2]);
                    vm.SearchResult.UpdateViewState();
                    return vm;
                }
            }
        }

        #endregion
    }
}
