/*
 * Edits the table list that one suggestion keeps for a single connection and data platform. The
 * constructor finds or creates that list and builds one TableNode per entry. Search filters a
 * cached entity list into SearchResult. Toggle, add, remove, drag, sort and import all change
 * TableListNodes and TableList.DataSources together. That keeps the two collections aligned by
 * index and sets IsDirty, which is what enables SaveCommand. Saving appends a newly created list
 * to the suggestion, writes it through Atlas.IO and then calls OnSaveCallback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.Query;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SuggestionsManager.TableSelector
{
    /// <summary>
    /// Passes itself to every TableNode and SearchTableNode it creates, so label edits and toggles
    /// on those nodes call back into OnLabelChanged and OnToggleTable here.
    /// </summary>
    public class TableSelectorViewModel :
        ViewModelBase,
        ITableNodeCallback,
        IHelpSource,
        IFocusSearchBoxCallback
    {
        /// <summary>
        /// A null atlas is accepted, as CreateSample does; the view model then has no help and
        /// TableListNodes stays empty even if the matched list has entries.
        /// </summary>
        public TableSelectorViewModel(
            IAtlasController atlas,
            Suggestion suggestion,
            string connection,
            DataPlatform platform,
            Action onSaveCallback,
            Navigation navigation,
            GetEntityByNameDelegate getEntityByName,
            GetConnectionEntitiesDelegate getConnectionEntities)
        {
            Atlas = atlas;
            Suggestion = suggestion;
            Connection = connection;
            Platform = platform;
            OnSaveCallback = onSaveCallback;
            Navigation = navigation;
            GetEntityByName = getEntityByName;
            GetConnectionEntities = getConnectionEntities;

            // The connection match ignores case and treats a null Connection as empty, so
            // "localhost" matches a stored "LOCALHOST", and a null stored connection matches only
            // an empty connection argument.
            TableList = Suggestion.List.FirstOrDefault(
                list =>
                    (list.Connection ?? string.Empty).Equals(connection, StringComparison.InvariantCultureIgnoreCase) &&
                    list.DataPlatform.Equals(platform));

            // When no stored list matches, a fresh list is made and flagged, so SaveCommand knows
            // to append it to Suggestion.List before writing.
            if (TableList == null)
            {
                TableList = new AtlasDataSourceList(Connection, Platform);

                IsNewTableList = true;
            }

            if (Atlas != null)
            {
                Help = HelpViewModel.CreateFeatureHelp(
                    Atlas,
                    HelpFeatureCodes.SuggestionList.Tables);

                BuildTableListNodes();
            }

            // Cleared after setup so SaveCommand stays disabled until the user makes a real edit.
            IsDirty = false;

            UpdateSubtitleText();
        }

        public IAtlasController Atlas { get; set; }

        /// <summary>
        /// Label edits change nothing in this class besides enabling save.
        /// </summary>
        public void OnLabelChanged(TableNodeBase tableNode)
        {
            IsDirty = true;
        }

        private Suggestion Suggestion { get; }

        private string Connection { get; }

        private DataPlatform Platform { get; }

        /// <summary>
        /// Creates a new collection and assigns it in one step, so the bound view gets a single
        /// TableListNodes change. Nodes follow DataSources order one for one, which DragMoveCommand
        /// relies on when it moves both collections by the same indices.
        /// </summary>
        private void BuildTableListNodes()
        {
            ObservableCollection<TableNode> nodes = new ObservableCollection<TableNode>();

            foreach (DataSourceEntry tableEntry in TableList.DataSources)
            {
                TableNode node = CreateTableNode(tableEntry);

                if (node != null)
                {
                    nodes.Add(node);
                }
            }

            TableListNodes = nodes;
        }

        /// <summary>
        /// An entry whose entity lookup returns null still gets a node through
        /// TableNode.CreateMissing, so the node count keeps matching the entry count.
        /// </summary>
        private TableNode CreateTableNode(DataSourceEntry tableEntry)
        {
            string entityName = tableEntry.Name;

            Entity entity = GetEntityByName(Connection, entityName);

            if (entity == null)
            {
                return TableNode.CreateMissing(tableEntry, this);
            }

            return TableNode.Create(entity, tableEntry, this);
        }

        // ReSharper disable once UnusedAutoPropertyAccessor.Local
        private bool IsNewTableList { get; set; }

        // ReSharper disable once UnusedAutoPropertyAccessor.Local
        private AtlasDataSourceList TableList { get; }

        /// <summary>
        /// Bound by the view; assigning a new collection raises change notification through Set.
        /// </summary>
        public ObservableCollection<TableNode> TableListNodes
        {
            get
            {
                return _tableListNodes;
            }
            set
            {
                Set(() => TableListNodes, ref _tableListNodes, value);
            }
        }
        private ObservableCollection<TableNode> _tableListNodes = new ObservableCollection<TableNode>();

        /// <summary>
        /// Never returns null; an unset value reads as an empty string.
        /// </summary>
        public string SearchText
        {
            get
            {
                return _searchText ?? "";
            }
            set
            {
                Set(() => SearchText, ref _searchText, value);
            }
        }
        private string _searchText;

        /// <summary>
        /// Replaces SearchResult with at most the first 50 entities, in EntityList order, whose
        /// IsMatch accepts the upper-cased query. An empty query leaves the results empty. Each hit
        /// is pre-checked when a list node with exactly the same name already exists, so the search
        /// view shows which tables are already added.
        /// </summary>
        private void DoSearch(string searchText)
        {
            SearchResult.Clear();

            if (string.IsNullOrEmpty(searchText))
            {
                SubtitleText = "RESULTS";
                return;
            }

            const int maxResults = 50;

            SubtitleText = $"SEARCHING: '{searchText}' out of {EntityList.Count}...";

            string search = searchText.ToUpper();

            SearchTableNode[] matches = EntityList.Where(e => e.IsMatch(search)).Take(maxResults).ToArray();

            foreach (SearchTableNode node in matches)
            {
                // FindTableNode compares names exactly, so "custtable" would not count as already
                // added when the list holds "CustTable".
                node.IsChecked = FindTableNode(node.Name) != null;

                SearchResult.Add(node);
            }

            SubtitleText = "RESULTS";
        }

        /// <summary>
        /// Waits one second, then clears the IsNew highlight on every list node. The continuation
        /// runs on the UI scheduler from Atlas.Core because the nodes are bound to the view, so
        /// Atlas must be non-null here.
        /// </summary>
        private void UnmarkNewItems()
        {
            Task
                .Delay(TimeSpan.FromSeconds(1.0))
                .ContinueWith(
                    t =>
                    {
                        foreach (TableNode tableNode in TableListNodes)
                        {
                            if (tableNode.IsNew)
                            {
                                tableNode.IsNew = false;
                            }
                        }
                    },
                    CancellationToken.None,
                    TaskContinuationOptions.AttachedToParent,
                    Atlas.Core.GetUIScheduler());
        }

        /// <summary>
        /// The switch runs only when the value actually changes. Returning to Normal empties the
        /// search results and schedules the highlight clear. Entering Search leaves the results to
        /// BeginSearchCommand.
        /// </summary>
        public CommonViewState State
        {
            get
            {
                return _state;
            }
            set
            {
                if (Set(() => State, ref _state, value))
                {
                    switch (value)
                    {
                        case CommonViewState.Normal:
                            UnmarkNewItems();
                            SearchResult.Clear();
                            break;
                        case CommonViewState.Search:
                            // Search results are built in command.
                            break;
                    }

                    UpdateSubtitleText();
                }
            }
        }
        private CommonViewState _state;

        /// <summary>
        /// Only Normal and Search are handled; any other State value throws. The constructor call
        /// therefore depends on the default State being one of these two.
        /// </summary>
        private void UpdateSubtitleText()
        {
            switch (State)
            {
                case CommonViewState.Normal:
                    SubtitleText = "ADDED";
                    break;
                case CommonViewState.Search:
                    SubtitleText = "SEARCH";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(State), State, null);
            }
        }

        /// <summary>
        /// Fetched once on first use and cached for the life of the view model, so later changes to
        /// the connection's entities are not seen. A null GetConnectionEntities delegate gives an
        /// empty list.
        /// </summary>
        private List<SearchTableNode> EntityList
        {
            get
            {
                return _entityList ??
                       (_entityList = GetConnectionEntities?.Invoke(Connection)
                                          .Select(e => new SearchTableNode(e, this))
                                          .ToList() ?? new List<SearchTableNode>());
            }
        }

        private List<SearchTableNode> _entityList;

        public ObservableCollection<SearchTableNode> SearchResult { get; } = new ObservableCollection<SearchTableNode>();

        /// <summary>
        /// Returns true when the table was added and false when it was removed. The lookup is by
        /// name, so a search node toggles the list node that has the same name.
        /// </summary>
        public bool OnToggleTable(TableNodeBase tableNode)
        {
            string tableName = tableNode.Name;

            TableNode existing = FindTableNode(tableName);

            if (existing != null)
            {
                OnRemove(existing);
                return false;
            }
            else
            {
                OnAdd(tableNode);
                return true;
            }
        }

        private TableNode FindTableNode(string tableName)
        {
            return TableListNodes.FirstOrDefault(node => node.Name.Equals(tableName));
        }

        /// <summary>
        /// Sets the dirty flag first, so even a failed add leaves save enabled. The entry and node
        /// are built before either collection changes, so a failure there leaves both untouched.
        /// The node is appended to TableListNodes and the entry to DataSources, keeping their
        /// indices aligned. IsNew highlights the node until UnmarkNewItems runs.
        /// </summary>
        public void OnAdd(TableNodeBase searchNode)
        {
            try
            {
                IsDirty = true;

                DataSourceEntry entry = searchNode.GenerateEntry();

                TableNode node = CreateTableNode(entry);
                node.IsNew = true;

                TableListNodes.Add(node);
                TableList.AddEntry(entry);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to add table", ex);
            }
        }

        /// <summary>
        /// Removes the node by reference and the first entry whose name matches regardless of case.
        /// Either may be absent, and that part is then skipped.
        /// </summary>
        public void OnRemove(TableNodeBase tableNode)
        {
            try
            {
                IsDirty = true;

                TableNode node = TableListNodes.FirstOrDefault(n => n == tableNode);

                if (node != null)
                {
                    TableListNodes.Remove(node);
                }

                DataSourceEntry entry = TableList.DataSources.Find(
                    ds => ds.Name.Equals(tableNode.Name, StringComparison.InvariantCultureIgnoreCase));

                if (entry != null)
                {
                    TableList.DataSources.Remove(entry);
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to remove table", ex);
            }
        }

        /// <summary>
        /// Each get returns a new command. It can execute only while IsDirty is set.
        /// </summary>
        public RelayCommand SaveCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        try
                        {
                            if (IsNewTableList)
                            {
                                Suggestion.List.Add(TableList);
                                IsNewTableList = false;
                            }

                            // Written under the suggestion's title. IsDirty is cleared and the
                            // callback is called only after this write succeeds, so a failure
                            // leaves the edits pending and save enabled.
                            Atlas.IO.SaveDataSourceList(Suggestion.Title, TableList);

                            IsDirty = false;

                            OnSaveCallback();
                        }
                        catch (Exception ex)
                        {
                            Atlas.ShowErrorMessage("Failed to save suggestion list", ex);
                        }
                    },
                    () => IsDirty);
            }
        }

        /// <summary>
        /// Called after every successful save.
        /// </summary>
        public Action OnSaveCallback { get; set; }
        private Navigation Navigation { get; }
        private GetEntityByNameDelegate GetEntityByName { get; }
        private GetConnectionEntitiesDelegate GetConnectionEntities { get; }

        /// <summary>
        /// Loads the chosen list file and opens an ImportTablesViewModel that compares it with the
        /// current list. OnImportTables receives the tables the user picks. The import screen's
        /// back command is this navigation's previous command.
        /// </summary>
        public RelayCommand ImportCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        try
                        {
                            System.IO.FileInfo file = Atlas.View.ShowOpenDialog(
                                "Select table list to import",
                                Atlas.IO.GetDialogFilter(typeof(AtlasDataSourceList)));

                            // A cancelled dialog gives null, and a path that no longer exists is
                            // ignored without an error.
                            if (file != null && file.Exists)
                            {
                                AtlasDataSourceList tableList = Atlas.IO.LoadDataSourceList(file.FullName);

                                ImportTablesViewModel viewModel =
                                    new ImportTablesViewModel(Atlas, TableList, tableList, OnImportTables);

                                // Set back button to go back to current screen.
                                viewModel.BackCommand = Navigation.PreviousCommand;

                                Navigation.PopUntilContent(Navigation.Active);
                                Navigation.Push(viewModel);
                                Navigation.Active = viewModel;
                            }
                        }
                        catch (Exception ex)
                        {
                            Atlas.View.ShowErrorMessage("Failed to import", ex);
                        }
                    });
            }
        }

        /// <summary>
        /// Leaves the import screen first, then adds each picked entity as a new SearchTableNode
        /// through OnAdd. Each one is highlighted as new, and the highlight is cleared one second
        /// later.
        /// </summary>
        private void OnImportTables(string title, IEnumerable<ImportTableNode> tables)
        {
            // Need to go back such that the search box is focused on initial load.
            Navigation.GoBack();

            foreach (ImportTableNode import in tables)
            {
                SearchTableNode node = new SearchTableNode(import.Entity, this);

                OnAdd(node);
            }

            UnmarkNewItems();
        }

        /// <summary>
        /// Writes the current list, including unsaved edits, to any chosen path. An existing file
        /// is deleted before the write. It neither changes IsDirty nor touches the suggestion.
        /// </summary>
        public RelayCommand ExportCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        try
                        {
                            System.IO.FileInfo file = Atlas.View.ShowSaveDialog(
                                $"Export list",
                                Atlas.IO.GetDialogFilter(typeof(AtlasDataSourceList)));

                            if (file != null)
                            {
                                if (file.Exists)
                                {
                                    file.Delete();
                                }

                                Atlas.IO.SaveDataSourceList(TableList, file.FullName);
                            }
                        }
                        catch (Exception ex)
                        {
                            Atlas.ShowErrorMessage("Failed to export suggestion list", ex);
                        }
                    });
            }
        }

        /// <summary>
        /// Applies the same From and To indices to the nodes and to the entries, which is correct
        /// only while both collections are aligned. An out-of-range index throws and is reported as
        /// an error.
        /// </summary>
        public RelayCommand<DragMoveParameter> DragMoveCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter>(move =>
                {
                    try
                    {
                        TableListNodes.Move(move.From, move.To);
                        TableList.DataSources.Move(move.From, move.To);

                        IsDirty = true;
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to reorder table", ex);
                    }
                });
            }
        }

        /// <summary>
        /// Set by every edit path and cleared on construction and after a successful save. It is
        /// the CanExecute condition of SaveCommand.
        /// </summary>
        private bool IsDirty { get { return _isDirty; } set { Set(() => IsDirty, ref _isDirty, value); } }
        private bool _isDirty;

        /// <summary>
        /// Begin searching.
        /// </summary>
        public RelayCommand BeginSearchCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Switching State first sets the subtitle to "SEARCH"; DoSearch then fills the
                    // results and sets it to "RESULTS".
                    State = CommonViewState.Search;
                    DoSearch(SearchText);
                });
            }
        }

        /// <summary>
        /// Cancel searching and return to normal state.
        /// </summary>
        public RelayCommand CancelSearchCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        // Returning to Normal clears the results and schedules the highlight
                        // clear. The text is emptied and the optional focus callback puts the
                        // cursor back in the search box.
                        State = CommonViewState.Normal;
                        SearchText = "";

                        FocusSearchBoxCallback?.Invoke();
                    });
            }
        }

        /// <summary>
        /// The setter sorts even when the same value is chosen again, because it ignores Set's
        /// result. So picking Name twice re-sorts and marks the list dirty both times.
        /// </summary>
        public SortMethod SortMethod
        {
            get
            {
                return _sortMethod;
            }
            set
            {
                Set(() => SortMethod, ref _sortMethod, value);

                switch (value)
                {
                    case SortMethod.Name:
                    {
                        // ToList copies the sorted entries before Clear; a deferred OrderBy would
                        // read an already emptied list. For example, entries named B, A, C become
                        // A, B, C. OrderBy keeps equal keys in their existing order.
                        List<DataSourceEntry> entries =
                            TableList.DataSources.OrderBy(entry => entry.Name).ToList();

                        TableList.DataSources.Clear();

                        TableList.DataSources.AddRange(entries);

                        IsDirty = true;
                    }
                    break;
                    case SortMethod.Label:
                    {
                        List<DataSourceEntry> entries =
                            TableList.DataSources.OrderBy(entry => entry.Label).ToList();

                        TableList.DataSources.Clear();

                        TableList.DataSources.AddRange(entries);

                        IsDirty = true;
                    }
                    break;
                    case SortMethod.DateAdded:
                    {
                        List<DataSourceEntry> entries =
                            TableList.DataSources.OrderBy(entry => entry.DateAdded).ToList();

                        TableList.DataSources.Clear();

                        TableList.DataSources.AddRange(entries);

                        IsDirty = true;
                    }
                    break;
                    // Manual leaves the entry order and the dirty flag unchanged.
                    case SortMethod.Manual:
                        // No sorting. Keep file order as is.
                        break;
                }

                // Always rebuilds the nodes, including for Manual, so TableListNodes follows the
                // new entry order. Any IsNew highlight is lost because the nodes are recreated.
                BuildTableListNodes();
            }
        }
        private SortMethod _sortMethod;

        public HelpViewModel Help { get; set; }

        public string SubtitleText { get { return _SubtitleText; } set { Set(() => SubtitleText, ref _SubtitleText, value); } }
        private string _SubtitleText;

        /// <summary>
        /// Set by the view; CancelSearchCommand calls it only when it is non-null.
        /// </summary>
        public Action FocusSearchBoxCallback { get; set; }

        /// <summary>
        /// Sample built with no controller, with the first two sample entities added through OnAdd.
        /// </summary>
        public static TableSelectorViewModel SampleNormal
        {
            get
            {
                try
                {
                    TableSelectorViewModel viewModel = CreateSample();

                    foreach (SearchTableNode node in viewModel.EntityList.Take(2))
                    {
                        viewModel.OnAdd(node);
                    }

                    return viewModel;
                }
                catch (Exception ex)
                {
                    // The new exception carries the original's full text, stack trace included, as
                    // its message, but not as its InnerException.
                    throw new Exception(ex.ToString());
                }
            }
        }

        public static TableSelectorViewModel SampleSearch
        {
            get
            {
                try
                {
                    TableSelectorViewModel viewModel = CreateSample();

                    // Sets only State and SearchText; DoSearch does not run, so SearchResult stays
                    // empty.
                    viewModel.State = CommonViewState.Search;
                    viewModel.SearchText = "Cust";

                    return viewModel;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        public static TableSelectorViewModel SampleEmpty
        {
            get
            {
                try
                {
                    TableSelectorViewModel viewModel = CreateSample();

                    viewModel.State = CommonViewState.Search;
                    viewModel.SearchText = "";

                    return viewModel;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Builds a suggestion with no lists and four in-memory entities keyed by name. Both
        /// delegates read this dictionary, so a name missing from it throws KeyNotFoundException
        /// instead of returning null. Atlas, the save callback and navigation are null.
        /// </summary>
        private static TableSelectorViewModel CreateSample()
        {
            List<AtlasDataSourceList> dataSourcesList = new List<AtlasDataSourceList>();

            Suggestion suggestion = new Suggestion("IT & Security", dataSourcesList);

            Dictionary<string, Entity> entityLookup = new Dictionary<string, Entity>();

            // Note: This database may not actually exist. If it does no problem!

            string[] entityNames = {"CustTrans", "CustTable", "CurrencyCode", "LedgerTrans"};
            string[] entityLabels = {"Customer Transactions", "Customers", "Currency", "Ledger Transactions"};

            // Zip pairs each name with the label at the same position.
            foreach (
                var item in entityNames.Zip(entityLabels, (n, l) => new {name = n, label = l}))
            {
                Entity entity = new Entity().SetName(item.name).SetLabel(item.label);

                entityLookup.Add(item.name, entity);
            }

            TableSelectorViewModel viewModel =
                new TableSelectorViewModel(
                    null,
                    suggestion,
                    "localhost",
                    DataPlatform.AX2012,
                    null,
                    null,
                    (con, tab) => entityLookup[tab],
                    con => entityLookup.Values.ToList());

            return viewModel;
        }
    }
}
