/*
 * Drives the filter step of a query wizard, keeping a list of filter nodes in step with the
 * filters held by the query's data sources. The constructor builds one node per field of the
 * primary table (LoadQuery), then mirrors the query's current filters into SelectedFields
 * (LoadSelection). Change handlers on the query's data sources and on each data source's Filters
 * collection run LoadSelection again, so the query stays the source of truth. Adding and removing
 * nodes writes straight into the owning data source. The field-properties dialog and the
 * add-more-fields popup share the query through the callback interfaces this class implements.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.FieldEditors;
using RalsaZo.Atlas.Controls.MVM.FilterGeneration.AddIn;
using RalsaZo.Atlas.Controls.MVM.FilterGeneration.ViewModel;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.AddMoreFields;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.DataField;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.Filter;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query.Presentation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.FilterSelector
{
    public class FilterSelectorViewModel : ViewModelBase, IAddMoreFieldsCallback, IHelpSource, IFocusSearchBoxCallback,
        FilterGenerationTemplateEditorViewModel.ICallback, IFieldPropertiesEditorNavigation, IFilterNodeCallback
    {
        #region Private

        /// <summary>
        /// Built once in the constructor and reused for every OnEditProperties call; only its
        /// active editor changes.
        /// </summary>
        private FieldPropertiesEditorViewModel FieldPropertiesEditor { get; set; }
        private ShowDialogParameter FieldPropertiesDialogParameter { get; set; }
        private string _filterText;
        /// <summary>
        /// Maps a primary-table field name to its single FilterNode, so a filter on the primary
        /// data source always reuses the same node object that AllFields and SearchResult hold.
        /// </summary>
        private Dictionary<string, FilterNode> PrimaryFieldsLookup { get; set; }
        private NewDataSource PrimaryDataSource { get; set; }
        private Entity PrimaryEntity { get; set; }
        /// <summary>
        /// Root navigation stack for the add-more-fields popup; ShowAddMoreFields clears it before
        /// pushing a new view model.
        /// </summary>
        private Navigation AddMoreNavigation { get; }
        private CommonViewState _activeViewState;

        Navigation IAddMoreFieldsCallback.RootNavigation => AddMoreNavigation;

        void IAddMoreFieldsCallback.OnFieldRemoved(FieldInfo fieldInfo, TableInfo table)
        {
            var dsKey = table.Key;
            var fieldName = fieldInfo.Name;

            // First throws InvalidOperationException if no selected node matches the table key and
            // field name.
            var node = SelectedFields.First(node => node.Info.IsEqual(dsKey, fieldName));
            OnRemoveField(node);
        }

        void IAddMoreFieldsCallback.OnFieldAdded(FieldInfo fieldInfo, TableInfo table)
        {
            var dsKey = table.Key;
            var ds = ServerQueryVM.GetDataSource(dsKey);
            var fieldName = fieldInfo.Name;
            FilterNode node;

            // Primary-table fields reuse their existing node, so IsSelected stays in step with the
            // node shown in AllFields; fields of other tables get a new node and a new filter.
            if (dsKey.Equals(PrimaryDataSource.Key))
            {
                // First throws if the primary table has no node with this name.
                node = AllFields.First(n => n.Name.Equals(fieldName));
            }
            else
            {
                node = CreateFilterNode(fieldInfo.EntityField, new NewFilter(ds, fieldInfo.EntityField));
            }

            OnAddField(node);
        }


        bool IAddMoreFieldsCallback.IsNumericOnly => false;

        public HelpViewModel Help { get; }

        #endregion Private

        /// <summary>
        /// Picks the query kind in a fixed order: a formula query wins over report properties, and
        /// report properties win over any other query.
        /// </summary>
        public FilterGeneratorQueryInfo GetQueryInfo()
        {
            if (ServerQueryVM.IsFormula)
                return FilterGeneratorQueryInfo.CreateFormulaQuery();

            NewReportProperties reportProperties = AdditionalProperties.
                OfType<NewReportProperties>().
                FirstOrDefault();

            if (reportProperties != null)
                return FilterGeneratorQueryInfo.
                    CreateReportQuery(reportProperties.ReportInsertType);

            return FilterGeneratorQueryInfo.CreateOtherQuery();
        }

        /// <summary>
        /// Compares each node's Info with the given filter using ==; returns null when no selected
        /// node holds it.
        /// </summary>
        public FilterNode GetFilterNode(NewFilter filter)
        {
            return SelectedFields.FirstOrDefault(item => item.Info == filter);
        }

        #region Constructor

        /// <summary>
        /// The order of steps matters: SelectedFields and its view must exist before LoadSelection
        /// fills them, and FilterGenerationEditor must exist before LoadQuery hooks its Changed
        /// event. With a null callback, as the samples use, Atlas, FilterGenerationEditor, State
        /// and Help stay null and nothing is loaded.
        /// </summary>
        public FilterSelectorViewModel(ServerQueryVM serverQueryVM, IFilterSelectorCallback callback,
            bool isUploadQuery, IList<IQueryProperties> additionalProperties)
        {
            ServerQueryVM = serverQueryVM;
            Callback = callback;
            IsUploadQuery = isUploadQuery;
            AdditionalProperties = additionalProperties;
            AddMoreNavigation = new Navigation();
            AllFields = new List<FilterNode>();
            AutoReportFields = new List<FilterNode>();
            ActiveViewState = CommonViewState.Normal;
            SelectedFields = new ObservableCollection2<FilterNode>();
            SelectedFieldsView = CollectionViewSource.GetDefaultView(SelectedFields);
            // The view shows only selected nodes that are not marked for filter generation; it is
            // refreshed when the template or SelectedFields changes.
            SelectedFieldsView.Filter = item =>
            {
                FilterNode node = item as FilterNode;
                return node != null && FilterGenerationEditor?.IsGenerateFilter(node) != true;
            };

            if (Callback != null)
            {
                Atlas = Callback.Atlas;
                FilterGenerationEditor = new FilterGenerationTemplateEditorViewModel(Atlas, this);
                State = Atlas.State;
                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.ReportWizard.Filters);
                LoadQuery();
                LoadSelection();
            }

            // The Hide and Unhide lambdas read FieldPropertiesDialogParameter when they run, not
            // when they are created, so assigning it on the next statement is enough.
            FieldPropertiesEditor = new FieldPropertiesEditorViewModel(Atlas, isUploadQuery)
            {
                BrowseFilterTableAction = OnBrowseFilterTable,
                UnhideAction = () => FieldPropertiesDialogParameter.Unhide(),
                HideAction = () => FieldPropertiesDialogParameter.Hide(),
                Navigation = this
            };

            FieldPropertiesDialogParameter = ShowDialogParameter.CreatePaneModal(FieldPropertiesEditor)
                .SetTitle("Field Properties")
                .OnClose(ClearEditingFlags);

            // AdditionalInsertCommandVisibility depends on the collection's contents, so every
            // change to the collection re-raises it.
            CollectionChangedEventManager.AddHandler(AdditionalInsertCommands, (a, b) =>
                RaisePropertyChanged(() => AdditionalInsertCommandVisibility));
        }

        #endregion Constructor

        #region Filter Rows

        /// <summary>
        /// Refreshes the view for SelectedFields.
        /// </summary>
        private void RefreshSelectedFieldsView()
        {
            SelectedFieldsView.Refresh();
        }

        /// <summary>
        /// Rebuilds AllFields, PrimaryFieldsLookup and AutoReportFields only when the connection or
        /// the primary data source key differs from what was loaded before.
        /// </summary>
        private void LoadQuery()
        {
            RegisterQueryChangedHandler();
            var isDataSourceChanged = !string.Equals(PrimaryDataSource?.Key, ServerQueryVM
                .PrimaryDataSource.Key);

            // On the first call Connection is null, so the comparison gives null, "== true" gives
            // false, and the negation makes the branch run.
            if (!(Connection?.EqualsConnection(ServerQueryVM.ConnectionName) == true) || isDataSourceChanged)
            {
                NewDataConnection connectionVM = ServerQueryVM.Connection;

                if (connectionVM == null)
                    throw new Exception("Query connection is not set");

                Connection = connectionVM.Service;

                if (Connection == null)
                    throw new Exception("Query connection service is not set");

                PrimaryDataSource = ServerQueryVM.PrimaryDataSource;
                PrimaryEntity = Atlas.EntityByName(Connection.Name, PrimaryDataSource.Name);

                if (PrimaryEntity != null)
                {
                    foreach (EntityField entityField in PrimaryEntity.Fields.Values)
                    {
                        FilterNode node = CreateFilterNode(entityField,
                            new NewFilter(PrimaryDataSource, entityField));

                        AllFields.Add(node);
                    }

                    // ToDictionary throws if two primary fields share a name.
                    PrimaryFieldsLookup = AllFields.ToDictionary(node => node.Name);

                    // Each field of the "AutoReport" default group must exist in the lookup; an
                    // unknown name makes the indexer throw KeyNotFoundException.
                    foreach (var autoReportField in PrimaryEntity.GroupFieldsDefault("AutoReport").Select(entityField =>
                        PrimaryFieldsLookup[entityField.GetName()]))
                    {
                        AutoReportFields.Add(autoReportField);
                        autoReportField.IsAutoReport = true;
                    }
                }
            }
        }

        /// <summary>
        /// Every handler is removed before it is added, so calling this more than once never
        /// attaches a handler twice. The weak event managers do not keep this view model alive
        /// through the query or the template editor.
        /// </summary>
        private void RegisterQueryChangedHandler()
        {
            CollectionChangedEventManager.RemoveHandler(ServerQueryVM.DataSources, OnQueryDataSourcesChanged);
            UnregisterQueryFiltersChangedEventHandler(ServerQueryVM.DataSources);

            WeakEventManager<FilterGenerationTemplateEditorViewModel, EventArgs>.RemoveHandler(
                FilterGenerationEditor, "Changed", OnFilterTemplateChanged);

            CollectionChangedEventManager.RemoveHandler(SelectedFields, OnSelectedFieldsCollectionChanged);
            CollectionChangedEventManager.AddHandler(ServerQueryVM.DataSources, OnQueryDataSourcesChanged);
            RegisterQueryFiltersChangedEventHandler();

            WeakEventManager<FilterGenerationTemplateEditorViewModel, EventArgs>.AddHandler(
                FilterGenerationEditor, "Changed", OnFilterTemplateChanged);

            CollectionChangedEventManager.AddHandler(SelectedFields, OnSelectedFieldsCollectionChanged);
        }

        private void OnFilterTemplateChanged(object sender, EventArgs e)
        {
            RefreshSelectedFieldsView();
        }

        private void OnSelectedFieldsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshSelectedFieldsView();
        }

        /// <summary>
        /// Data sources that were removed are unhooked. The remaining ones are re-hooked, which
        /// also hooks any new ones. The selection is then rebuilt because filters may have come or
        /// gone with them.
        /// </summary>
        private void OnQueryDataSourcesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                UnregisterQueryFiltersChangedEventHandler(e.OldItems.OfType<NewDataSource>());

            RegisterQueryFiltersChangedEventHandler();
            LoadSelection();
        }

        private void OnQueryFiltersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            LoadSelection();
        }

        /// <summary>
        /// Uses the weak manager's RemoveHandler, so a data source that was never hooked is passed
        /// over.
        /// </summary>
        private void UnregisterQueryFiltersChangedEventHandler(IEnumerable<NewDataSource> dataSources)
        {
            foreach (var dataSource in dataSources)
                CollectionChangedEventManager.RemoveHandler(dataSource.Filters, OnQueryFiltersChanged);
        }

        /// <summary>
        /// Removing before adding keeps exactly one handler per Filters collection, even for data
        /// sources that were already hooked.
        /// </summary>
        private void RegisterQueryFiltersChangedEventHandler()
        {
            if (ServerQueryVM != null)
            {
                foreach (var dataSource in ServerQueryVM.DataSources)
                {
                    CollectionChangedEventManager.RemoveHandler(dataSource.Filters, OnQueryFiltersChanged);
                    CollectionChangedEventManager.AddHandler(dataSource.Filters, OnQueryFiltersChanged);
                }
            }
        }

        /// <summary>
        /// Detaches the query-level handlers so that later changes to a shared ServerQueryVM no
        /// longer rebuild this selection.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            if (ServerQueryVM != null)
            {
                CollectionChangedEventManager.RemoveHandler(ServerQueryVM.DataSources, OnQueryDataSourcesChanged);
                UnregisterQueryFiltersChangedEventHandler(ServerQueryVM.DataSources);
            }

            FilterGenerationEditor.Cleanup();
        }

        /// <summary>
        /// Rebuilds SelectedFields from the query's filters. Primary nodes are cleared first and
        /// then reselected only if a filter still refers to them. Filters on other tables get new
        /// nodes each time this runs.
        /// </summary>
        private void LoadSelection()
        {
            var selectedFields = new List<FilterNode>();

            foreach (var field in AllFields)
                field.IsSelected = false;

            foreach (NewDataSource dataSource in ServerQueryVM.DataSources)
            {
                foreach (NewFilter filter in dataSource.Filters)
                {
                    FilterNode node;

                    // Here the primary data source is matched by key, as OnFieldAdded matches it.
                    if (filter.DataSource.Key.Equals(PrimaryDataSource.Key))
                    {
                        // The indexer throws if a primary filter names a field that is not in the
                        // lookup.
                        node = PrimaryFieldsLookup[filter.Name];
                    }
                    else
                    {
                        Entity dsEntity = Atlas.EntityByName(Connection.Name, filter.DataSource.Name);
                        // Throws if the entity for that data source is not found or has no field
                        // with the filter's name.
                        EntityField entityField = dsEntity.Fields[filter.Name];
                        node = CreateFilterNode(entityField, filter);
                    }

                    node.IsSelected = true;
                    // Copies the filter's settings into the node, which matters for reused primary
                    // nodes that may hold earlier values.
                    node.LoadInfo(filter);
                    selectedFields.Add(node);
                }
            }

            SelectedFields.SuspendEvents();
            SelectedFields.Clear();
            SelectedFields.AddRange(selectedFields);
            SelectedFields.ResumeEvents();

            // The list is copied before the background task starts, so the task walks a fixed set
            // of nodes. Selected primary nodes also appear in AllFields, so their MainTable is set
            // twice.
            var filterNodes = SelectedFields.Concat(AllFields).ToList();
            FilterGenerationEditor.Load(ServerQueryVM);
            RefreshSelectedFieldsView();

            // Main-table lookups run off the calling thread. The first failure stops the loop, and
            // the message includes the full exception text.
            Task.Run(() =>
            {
                try
                {
                    foreach (var filterNode in filterNodes)
                    {
                        filterNode.MainTable = Atlas.MainTable(Connection.Name,
                            filterNode.Info.DataSource.Name, filterNode.Name);
                    }
                }
                catch (Exception ex)
                {
                    Atlas.ShowErrorMessage($"Failed to retrieve main table for '{ex}'");
                }
            });
        }

        #endregion Filter Rows

        #region Actions

        /// <summary>
        /// Primary-table fields of the "AutoReport" default group, each flagged IsAutoReport;
        /// filled by LoadQuery or CreateSample.
        /// </summary>
        public List<FilterNode> AutoReportFields { get; set; }
        /// <summary>
        /// One node per field of the primary table only; search and the add-all and remove-all
        /// commands work on this list.
        /// </summary>
        public List<FilterNode> AllFields { get; set; }
        /// <summary>
        /// The selected nodes in query order. Bound through SelectedFieldsView, which hides
        /// generate-filter nodes; the field-properties Next and Back navigation still walks the
        /// full list.
        /// </summary>
        public ObservableCollection2<FilterNode> SelectedFields { get; }
        public ICollectionView SelectedFieldsView { get; }
        public ObservableCollection<FilterNode> SearchResult { get; } = new ObservableCollection<FilterNode>();
        public ServiceViewModel Connection { get; set; }
        public ServerQueryVM ServerQueryVM { get; set; }
        private IFilterSelectorCallback Callback { get; set; }
        public ObservableCollection<CommandViewModel> AdditionalInsertCommands { get; } = new ObservableCollection<CommandViewModel>();

        public RelayCommand NextCommand { get; set; }

        public static FilterSelectorViewModel Sample
        {
            get
            {
                try
                {
                    return CreateSample();
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }

        public string FilterText
        {
            get
            {
                // Null is presented as an empty string, so callers can call string methods on it
                // without a null check.
                return _filterText ?? "";
            }
            set
            {
                SetFilterText(value);
            }
        }

        /// <summary>
        /// Each read returns a new command. It opens the popup on the primary data source with the
        /// relations tab active, and reports failures instead of throwing.
        /// </summary>
        public RelayCommand AddMoreCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        ShowAddMoreFields(ServerQueryVM.PrimaryDataSource.Key, true);
                    }
                    catch (Exception ex)
                    {
                        Atlas.ShowErrorMessage("Failed to add more filters", ex);
                    }
                });
            }
        }

        public static FilterSelectorViewModel SampleSearch
        {
            get
            {
                try
                {
                    var vm = CreateSample();
                    // Shows the second to fifth sample nodes as search results.
                    vm.SearchResult.AddRange(vm.AllFields.Skip(1).Take(4));
                    vm.ActiveViewState = CommonViewState.Search;
                    return vm;
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }

        #endregion Actions

        #region IAddMoreFieldsCallback Members

        /// <summary>
        /// The joined table is added to the query first and then linked as a child of its parent
        /// data source, which is looked up by key.
        /// </summary>
        void IAddMoreFieldsCallback.OnJoinMainTable(TableInfo mainTable)
        {
            var parentDataSourceKey = mainTable.ParentDataSource.Key;
            var parentDataSource = ServerQueryVM.GetDataSource(parentDataSourceKey);
            NewDataSource mainTableDataSource = mainTable.Info;
            ServerQueryVM.AddDataSource(mainTableDataSource);
            parentDataSource.ChildDataSources.Add(mainTableDataSource);
        }

        /// <summary>
        /// The deleted table's filters disappear with it, so the selection is rebuilt right away.
        /// </summary>
        void IAddMoreFieldsCallback.OnDeleteTable(TableInfo table)
        {
            ServerQueryVM.DeleteDataSource(table.Info);
            LoadSelection();
        }


        public IAtlasController Atlas { get; set; }

        public ApplicationState State { get; set; }




        private void AddMoreForDataSource(string dataSourceKey)
        {
            ShowAddMoreFields(dataSourceKey, false);
        }

        /// <summary>
        /// Does nothing when the client is not logged on. The popup gets a fresh
        /// AddMoreFieldsViewModel built from every data source in the query and becomes the only
        /// entry in the navigation stack.
        /// </summary>
        private void ShowAddMoreFields(string dataSourceKey, bool isShowRelationsTab)
        {
            if (Atlas.Client.IsLoggedOn())
            {
                AddMoreFieldsViewModel vm = new AddMoreFieldsViewModel(
                    Atlas.GetService(Connection.Name),
                    this,
                    BuildAddMoreFilters(ServerQueryVM.DataSources).ToList()
                );

                if (isShowRelationsTab)
                {
                    vm.ActiveDataSourceFieldSelector.ActivateRelationsTab();
                }

                AddMoreNavigation.Clear();
                AddMoreNavigation.Push(vm);
                AddMoreNavigation.Active = vm;

                // With a null or empty key the popup stays on its default data source.
                if (!string.IsNullOrEmpty(dataSourceKey))
                {
                    vm.NavigateTo(dataSourceKey);
                }

                Callback.ShowPopup(AddMoreFieldsViewModel.GetDialogParameter(AddMoreNavigation).SetTitle("Add Filters"));
            }
        }

        private bool IsUploadQuery { get; }
        private IList<IQueryProperties> AdditionalProperties { get; }

        /// <summary>
        /// Builds the editor for one filter. Added or removed filters go to the filter's own data
        /// source, not to the primary one. Upload queries get a filter-only editor; other queries
        /// also get field callbacks that add or remove output fields on the query.
        /// </summary>
        private EditFieldNodeBase BuildFilterEditor(NewFilter targetFilter)
        {
            var callbacks = new FilterEditorCallbacks(
                onAddCallback: filter => filter.DataSource.AddFilter(filter),
                onRemoveCallback: filter => filter.DataSource.RemoveFilter(filter));

            FieldEditorsBuilder builder = new FieldEditorsBuilder(Atlas);

            var filterBuilder = new EditFilterEditorBuilder(builder.Atlas, FieldPropertiesEditor, callbacks)
            {
                CanSplitFilters = !IsUploadQuery && !ServerQueryVM.IsFormula
            };

            if (IsUploadQuery)
            {
                return builder.BuildForUploadWizardFilter(targetFilter, filterBuilder);
            }

            var fieldCallbacks = new FieldEditorCallbacks(
                onAddCallback: field => ServerQueryVM.AddField(field),
                onRemoveCallback: field => ServerQueryVM.RemoveField(field));

            var fieldBuilder = new EditFieldEditorBuilder(builder.Atlas, FieldPropertiesEditor, fieldCallbacks);
            return builder.BuildForWizardFilter(ServerQueryVM, targetFilter, fieldBuilder, filterBuilder);
        }

        /// <summary>
        /// Runs when the properties dialog closes and before each edit, so that at most one node
        /// has IsEditing set.
        /// </summary>
        private void ClearEditingFlags()
        {
            foreach (FilterNode node in SelectedFields)
                node.IsEditing = false;
        }

        private FilterNode CreateFilterNode(EntityField field, NewFilter fieldInfo)
        {
            return new FilterNode(field, this, fieldInfo);
        }

        /// <summary>
        /// Design-time data: a view model with no callback, so nothing loads from a live
        /// connection. The last sample node is selected and the first three are marked as
        /// auto-report fields.
        /// </summary>
        private static FilterSelectorViewModel CreateSample()
        {
            FieldVM.CreateSamples(out NewDataSource dataSource,
                out List<FieldVM> fields, out List<NewFilter> filterList);

            FilterSelectorViewModel vm = new FilterSelectorViewModel(null, null,
                false, new List<IQueryProperties>())
            {
                PrimaryDataSource = dataSource,
                Connection = ServiceBaseViewModel.CreateServiceSample(DataPlatform.Ax7, "localhost")
            };

            vm.State = ApplicationState.CreateSample();

            IEnumerable<FilterNode> nodes = filterList.Select(info =>
            {
                FilterNode node = FilterNode.CreateSample(info.Name, "*");
                node.Label = info.Label;
                return node;
            });

            vm.AllFields.AddRange(nodes);
            vm.AllFields[0].MainTable = new Entity();
            // Despite its name, this variable holds the last node in AllFields.
            FilterNode firstNode = vm.AllFields.Last();
            firstNode.IsSelected = true;
            vm.SelectedFields.Add(firstNode);

            foreach (FilterNode node in vm.AllFields.Take(3))
            {
                node.IsAutoReport = true;
                vm.AutoReportFields.Add(node);
            }

            return vm;
        }

        /// <summary>
        /// Matches the text anywhere in a field's name or label, ignoring case through ToUpper; for
        /// example "cust" matches a label "Customer account". Blank or whitespace text gives an
        /// empty result, and only primary-table fields are searched.
        /// </summary>
        private void Search()
        {
            IEnumerable<FilterNode> filter = new FilterNode[0];

            if (!string.IsNullOrWhiteSpace(FilterText))
            {
                filter = AllFields.Where(node => node.Info.Name.ToUpper().Contains(FilterText.ToUpper()) ||
                                                 node.Info.Label.ToUpper().Contains(FilterText.ToUpper()));
            }

            SearchResult.Clear();
            SearchResult.AddRange(filter);
        }

        private void SetFilterText(string value)
        {
            Set(() => FilterText, ref _filterText, value);
        }

        private IEnumerable<TableInfo> BuildAddMoreFilters(IList<NewDataSource> dataSources)
        {
            return AddMoreFieldsViewModel.BuildFilters(Atlas, Connection.Name, dataSources);
        }

        /// <summary>
        /// Opens the add-more popup on the data source that owns the filter.
        /// </summary>
        private void OnBrowseFilterTable(NewFilter filter)
        {
            string key = filter.DataSource.Key;
            AddMoreForDataSource(key);
        }

        #endregion Actions

        #region IFieldPropertiesNavigation Members

        /// <summary>
        /// Moves the properties editor to the next selected node. For example, when editing the
        /// second of three nodes it opens the third; on the last node or when none is editing it
        /// does nothing.
        /// </summary>
        void IFieldPropertiesEditorNavigation.Next()
        {
            ObservableCollection2<FilterNode> fields = SelectedFields;
            FilterNode previousEditingNode = SelectedFields.FirstOrDefault(f => f.IsEditing);
            if (previousEditingNode != null && fields.Last() != previousEditingNode)
            {
                int index = fields.IndexOf(previousEditingNode) + 1;
                OnEditProperties(fields[index]);
            }
        }

        /// <summary>
        /// Works on a copy of the list. When editing the second of three nodes it opens the first;
        /// on the first node it does nothing.
        /// </summary>
        void IFieldPropertiesEditorNavigation.Back()
        {
            var fields = SelectedFields.ToList();
            FilterNode previousEditingNode = fields.FirstOrDefault(f => f.IsEditing);
            if (previousEditingNode != null && previousEditingNode != fields.First())
            {
                int index = fields.IndexOf(previousEditingNode) - 1;
                OnEditProperties(fields[index]);
            }
        }

        #endregion

        public CommonViewState ActiveViewState
        {
            get { return _activeViewState; }
            set
            {
                Set(() => ActiveViewState, ref _activeViewState, value);
            }
        }

        /// <summary>
        /// Switches to the search view only for non-empty text, but always runs Search.
        /// Whitespace-only text therefore shows the search view with no results.
        /// </summary>
        public RelayCommand BeginSearchCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    if (!string.IsNullOrEmpty(FilterText))
                        ActiveViewState = CommonViewState.Search;
                    Search();
                });
            }
        }

        /// <summary>
        /// Resets the text, the results and the view state, then asks the view to put focus back in
        /// the search box if a callback is set.
        /// </summary>
        public RelayCommand CancelSearchCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    SetFilterText(string.Empty);
                    SearchResult.Clear();
                    ActiveViewState = CommonViewState.Normal;
                    FocusSearchBoxCallback?.Invoke();
                });
            }
        }

        public Action FocusSearchBoxCallback { get; set; }

        /// <summary>
        /// Passes every primary-table node to OnRemoveField, which skips nodes that are not
        /// selected.
        /// </summary>
        public RelayCommand RemoveAllCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        foreach (var node in AllFields)
                        {
                            OnRemoveField(node);
                        }
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when removing all fields", e);
                    }
                });
            }
        }

        public RelayCommand AddAutoReportFieldsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    AddFields(AutoReportFields);
                });
            }
        }

        public RelayCommand AddAllFieldsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    AddFields(AllFields);
                });
            }
        }

        public RelayCommand AddSearchFieldsCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    AddFields(SearchResult);
                });
            }
        }

        /// <summary>
        /// Nodes that are already selected are skipped by OnAddField, so adding the same list twice
        /// is harmless. The first exception stops the loop, and nodes added before it stay added.
        /// </summary>
        private void AddFields(IList<FilterNode> fields)
        {
            try
            {
                foreach (var node in fields)
                {
                    OnAddField(node);
                }
            }
            catch (Exception e)
            {
                Atlas.ShowErrorMessage("Unexpected error when adding fields", e);
            }
        }

        #region Filter Node Events

        /// <summary>
        /// Does nothing for a node that is already selected. Otherwise the node flag,
        /// SelectedFields and the query's data source are updated together, so they agree.
        /// </summary>
        public void OnAddField(FilterNode filterNode)
        {
            if (!filterNode.IsSelected)
            {
                filterNode.IsSelected = true;
                SelectedFields.Add(filterNode);
                NewFilter filter = filterNode.Info;
                filter.DataSource.AddFilter(filter);
            }
        }

        /// <summary>
        /// The mirror of OnAddField: only a selected node is removed, from both the list and its
        /// data source.
        /// </summary>
        public void OnRemoveField(FilterNode filterNode)
        {
            if (filterNode.IsSelected)
            {
                filterNode.IsSelected = false;
                SelectedFields.Remove(filterNode);
                NewFilter filter = filterNode.Info;
                filter.DataSource.RemoveFilter(filter);
            }
        }

        /// <summary>
        /// Finds or creates the child data source that joins this field's main table, then opens
        /// the add-more popup on it. The key is built from the parent key plus the field name,
        /// together with the table type and name, so browsing the same field twice reuses one data
        /// source.
        /// </summary>
        public void OnBrowseMainTable(FilterNode filterNode)
        {
            try
            {
                Entity mainTable = filterNode.MainTable;
                string name = mainTable.GetName();
                string label = mainTable.GetLabel();
                DataSourceType dataType = mainTable.DsType;
                string fieldName = filterNode.Name;
                // The main table's "RelatedField" attribute gives the relation name passed to
                // AddMainTable.
                string relationName = mainTable.Attributes["RelatedField"];
                var parentDataSource = filterNode.Info.DataSource;

                string tdsKey = Constants.CreateChildDataSourceKey(
                    Constants.CreateFieldKey(parentDataSource.Key,
                        filterNode.Info.Name), dataType, name);

                NewDataSource dataSource = ServerQueryVM.GetDataSource(tdsKey);

                if (dataSource == null)
                {
                    dataSource = ServerQueryVM.AddMainTable(parentDataSource, name, label,
                        dataType, fieldName, relationName);
                }

                string dsKey = dataSource.Key;
                AddMoreForDataSource(dsKey);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to browse fieldVm main table", ex);
            }
        }

        /// <summary>
        /// Marks only this node as editing, which Next and Back rely on, and loads a fresh editor
        /// into the shared dialog. An open dialog just swaps its content instead of opening a
        /// second popup.
        /// </summary>
        public void OnEditProperties(FilterNode filterNode)
        {
            ClearEditingFlags();
            filterNode.IsEditing = true;
            EditFieldNodeBase fieldEditor = BuildFilterEditor(filterNode.Filter);

            // Sets these again on each edit, so they match the dialog parameter held by this view
            // model.
            FieldPropertiesEditor.HideAction = FieldPropertiesDialogParameter.Hide;
            FieldPropertiesEditor.UnhideAction = FieldPropertiesDialogParameter.Unhide;
            FieldPropertiesEditor.SetActiveEditor(fieldEditor, retainActiveTab: false);

            if (!FieldPropertiesDialogParameter.IsOpen)
            {
                Callback.ShowPopup(FieldPropertiesDialogParameter);
            }
        }

        public void OnPickFilter(FilterNode filterNode)
        {
            try
            {
                // A null or empty result leaves the criteria as they were.
                string newValue = Atlas.Core.PickRange(filterNode.Label, IsUploadQuery);

                if (!string.IsNullOrEmpty(newValue))
                {
                    filterNode.Info.Criteria = newValue;
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to pick filter value", ex);
            }
        }

        /// <summary>
        /// Filter generation is off for upload queries; otherwise it depends on whether the
        /// application state is Excel.
        /// </summary>
        public bool CanGenerateFilter
        {
            get
            {
                if (IsUploadQuery)
                    return false;

                return Atlas.State.IsExcel;
            }
        }

        #endregion Filter Node Events

        FilterGenerationTemplateEditorViewModel IFilterNodeCallback.GetFilterGenerationEditor()
        {
            return FilterGenerationEditor;
        }

        public bool IsPrimaryMasterQuery { get; }
        public FilterGenerationTemplateEditorViewModel FilterGenerationEditor { get; }

        public RelayCommand<FilterLayoutEditorViewModel> GenerateAllFiltersCommand
        {
            get
            {
                // Marks every selected node not yet marked for generation with the chosen layout.
                // The list is built first, so marking nodes inside the loop does not change which
                // nodes it visits. The command can run only when CanGenerateFilter is true.
                return new RelayCommand<FilterLayoutEditorViewModel>(layout =>
                {
                    try
                    {
                        var allFields = SelectedFields.Where(
                            filterNode => !FilterGenerationEditor.IsGenerateFilter(filterNode)).ToList();

                        foreach (FilterNode field in allFields)
                            FilterGenerationEditor.ChangeFilterLayout(field, layout);
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage($"Unexpected error when trying to mark filters for auto-generation", e);
                    }
                }, layout => CanGenerateFilter);
            }
        }

        public RelayCommand SetFilterCriteriaToAllCommand
        {
            get
            {
                // Sets "*" as the criteria on every selected node, including nodes hidden from the
                // view.
                return new RelayCommand(() =>
                {
                    try
                    {
                        foreach (var node in SelectedFields)
                            node.Info.Criteria = "*";
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage($"Unexpected error when setting filters criteria", e);
                    }
                });
            }
        }

        public RelayCommand ClearAllCommand
        {
            get
            {
                // Sets empty criteria on every selected node, including nodes hidden from the
                // view.
                return new RelayCommand(() =>
                {
                    try
                    {
                        foreach (var node in SelectedFields)
                            node.Info.Criteria = "";
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage($"Unexpected error when setting filters criteria", e);
                    }
                });
            }
        }

        /// <summary>
        /// The default command can never run; a host can replace it through the setter.
        /// </summary>
        public RelayCommand SaveAndInspectCommand { get; set; } = new RelayCommand(() => { }, () => false);

        /// <summary>
        /// Visible when at least one additional insert command can run with a null parameter; an
        /// empty collection gives Collapsed.
        /// </summary>
        public Visibility AdditionalInsertCommandVisibility
        {
            get
            {
                if (AdditionalInsertCommands.Any(item => item.Command.CanExecute(null)))
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
    }

    
}
