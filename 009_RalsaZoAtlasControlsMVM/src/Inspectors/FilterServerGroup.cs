/*
 * Presents every filter of a server query's data sources as FilterNode objects and runs the
 * panel's commands that add, remove, clear, copy or mark those filters. Data sources hold the real
 * NewFilter objects. Any change to a data-source list or to a filter collection triggers
 * BuildFilters, which rebuilds Filters. FiltersView is then refreshed as the part of Filters not
 * marked for template generation. Adding and removing are passed to the
 * IFilterServerGroupCallback, while the nested SampleBuilder assembles a preconfigured group
 * through chained callbacks and hands it on via Apply.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Controls.MVM.FilterGeneration.ViewModel;
using RalsaZo.Atlas.Controls.MVM.Wizards.AddMoreFields;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
    /// <summary>
    /// Serves as the filter-specific server group and as the IFilterNodeCallback that every
    /// FilterNode it creates reports back to.
    /// </summary>
    public class FilterServerGroup : ServerGroup, IFilterNodeCallback
    {
        /// <summary>
        /// Display subset of Filters. It is rebuilt by RefreshFiltersView and excludes nodes the
        /// generation editor marks as generated.
        /// </summary>
        public ObservableCollection<FilterNode> FiltersView { get; } = new();
        /// <summary>
        /// One node per filter across all data sources, replaced wholesale by BuildFilters and
        /// filled directly by SampleBuilder.AddFilter.
        /// </summary>
        public ObservableCollection<FilterNode> Filters { get; } = new();

        /// <summary>
        /// Builds a group over a one-table query and acts as both of its callbacks; the callback
        /// methods do nothing.
        /// </summary>
        public class SampleBuilder<TParent> : IFilterServerGroupCallback, IServerGroupCallback
        {
            /// <summary>
            /// Taken from the editor's sample view model and returned to the group through
            /// GetFilterGenerationEditor.
            /// </summary>
            private FilterGenerationTemplateEditorViewModel _filterGenerationTemplateEditor;
            /// <summary>
            /// Turns the finished group into the caller's parent object when Apply is read.
            /// </summary>
            private readonly Func<FilterServerGroup, TParent> _applyCallback;
            /// <summary>
            /// The group being built, created once in the constructor and changed by the indexer
            /// callbacks.
            /// </summary>
            private FilterServerGroup vm;

            public void OnEditFilter(IEditField filterNode)
            {
            }

            public void AddFilterFromAddMore(NewFilter filter)
            {
            }

            public void RemoveFilter(NewFilter filterNode)
            {
            }

            public FilterGenerationTemplateEditorViewModel GetFilterGenerationEditor()
            {
                return _filterGenerationTemplateEditor;
            }

            /// <summary>
            /// Has no setter or initializer here, so it always reads false.
            /// </summary>
            public bool IsPrimaryMasterQuery { get; }

            public SampleBuilder(Func<FilterServerGroup, TParent> applyCallback, string tableName)
            {
                _filterGenerationTemplateEditor = FilterGenerationTemplateEditorViewModel.Sample.ViewModel;
                _applyCallback = applyCallback;
                try
                {
                    // The query gets a single data source named and labelled with tableName, so
                    // the group's data-source wiring has one source to subscribe to.
                    var serverQueryVm = new ServerQueryVM(default);
                    serverQueryVm.AddDataSource(new NewDataSource()
                    {
                        Name = tableName,
                        Label = tableName,
                    });
                    // Passes this builder as both callbacks with isPrimaryMasterQuery true; the
                    // group's constructor needs FilterCallback to be non-null outside design mode.
                    vm = new FilterServerGroup(false, serverQueryVm, this, this, true);

                }
                catch (Exception e)
                {
                    // Any construction failure is rethrown wrapped, with the original exception as
                    // the inner exception.
                    throw new Exception($"FAILED!!!", e);
                }
            }

            /// <summary>
            /// Each read returns a new callback that adds a selected sample node to Filters and
            /// returns this builder so calls can be chained. Failures go to Error instead of being
            /// thrown.
            /// </summary>
            public Common.IndexerCallback<SampleBuilder<TParent>, string, string> AddFilter => new((fieldName, criteria) =>
            {
                try
                {
                    var filterNode = FilterNode.CreateSample(
                        fieldName: fieldName,
                        criteria: criteria
                    );
                    filterNode.IsSelected = true;
                    vm.Filters.Add(filterNode);
                }
                catch (Exception ex)
                {
                    Error = ex.ToString();
                }

                return this;
            });

            /// <summary>
            /// An index outside Filters raises an exception inside the try, so the failure lands in
            /// Error and the builder is still returned.
            /// </summary>
            public Common.IndexerCallback<SampleBuilder<TParent>, int, bool> SetFilterEditing => new((filterIndex, isEditing) =>
            {
                try
                {
                    vm.Filters[filterIndex].IsEditing = isEditing;
                }
                catch (Exception ex)
                {
                    Error = ex.ToString();
                }

                return this;
            });

            /// <summary>
            /// Sets IsMissing on the underlying filter rather than on the node, with the same error
            /// capture as the other callbacks.
            /// </summary>
            public Common.IndexerCallback<SampleBuilder<TParent>, int, bool> SetFilterMissing
                => new((filterIndex, isMissing) =>
                    {
                        try
                        {
                            vm.Filters[filterIndex].Filter.IsMissing = isMissing;
                        }
                        catch (Exception ex)
                        {
                            Error = ex.ToString();
                        }

                        return this;
                    });

            public Common.IndexerCallback<SampleBuilder<TParent>, int, string> SetFilterState
                => new((filterIndex, state) =>
                    {
                        try
                        {
                            // A state string that is not a FilterCriteriaState name fails TryParse
                            // and is ignored silently, without setting Error.
                            if (Enum.TryParse(state, out FilterCriteriaState result))
                            {
                                vm.Filters[filterIndex].CriteriaState = result;
                            }
                        }
                        catch (Exception ex)
                        {
                            Error = ex.ToString();
                        }

                        return this;
                    });

            /// <summary>
            /// Holds the text of the most recent exception caught by an indexer callback; later
            /// failures overwrite it.
            /// </summary>
            public string Error { get; set; }
            /// <summary>
            /// Evaluated on every read, so each access calls the apply callback again with the same
            /// group.
            /// </summary>
            public TParent Apply => _applyCallback(vm);

            public IAtlasController Atlas { get; }
            public Common.Navigation AddMoreNavigation { get; }
            
            public void ShowPopup(ShowDialogParameter parameter)
            {
            }

            public void OnDuplicateQuery(ServerQueryVM serverQueryVm)
            {
            }

            public void OnDeleteQuery(ServerQueryVM serverQueryVm)
            {
            }

            public void OnDeleteDataSource(ServerQueryVM serverQueryVm, NewDataSource dataSource)
            {
            }
        }

        /// <summary>
        /// Outside design mode, both the callback and the query must be non-null, otherwise a plain
        /// Exception is thrown before any event wiring.
        /// </summary>
        public FilterServerGroup(bool isUploadQuery, ServerQueryVM serverQueryVm, IFilterServerGroupCallback filterCallback, IServerGroupCallback callback, bool isPrimaryMasterQuery) : base(serverQueryVm, callback)
        {
            IsUploadQuery = isUploadQuery;
            FilterCallback = filterCallback;
            IsPrimaryMasterQuery = isPrimaryMasterQuery;

            // In design mode the constructor stops here, so no handlers are attached and Filters
            // stays empty unless filled directly.
            if (IsInDesignMode) return;
            if (FilterCallback == null)
            {
                throw new Exception("FilterCallback is null");
            }

            if (ServerQueryVm == null)
            {
                throw new Exception("ServerQueryVm is null");
            }

            // Read once; the group keeps this editor for its whole lifetime.
            FilterGenerationEditor = FilterCallback.GetFilterGenerationEditor();

            // Weak subscriptions through CollectionChangedEventManager let the query's collections
            // notify the group without holding it alive.
            CollectionChangedEventManager.AddHandler(ServerQueryVm.DataSources, OnDataSourcesChanged);
            // Also runs the first BuildFilters. Filters is subscribed only afterwards, so that
            // first fill does not go through RefreshFiltersView.
            RegisterDataSourceEventHandler();
            CollectionChangedEventManager.AddHandler(Filters, (a, b) =>
            {
                RefreshFiltersView();
            });

            // Without an editor, no Changed subscription is made.
            if (FilterGenerationEditor is not null)
            {
                WeakEventManager<FilterGenerationTemplateEditorViewModel, EventArgs>.AddHandler(FilterGenerationEditor, "Changed", OnFilterGenerationTemplateEditorChanged);
            }
        }

        public FilterGenerationTemplateEditorViewModel FilterGenerationEditor { get; }

        private void OnFilterGenerationTemplateEditorChanged(object sender, EventArgs e)
        {
            RefreshFiltersView();
        }

        /// <summary>
        /// Rebuilds the view from scratch. For example, with filters A, B and C where only B is
        /// marked as generated, FiltersView becomes A, C.
        /// </summary>
        private void RefreshFiltersView()
        {
            FiltersView.Clear();
            FiltersView.AddRange(Filters.Where(filterNode => FilterGenerationEditor is null || !FilterGenerationEditor.IsGenerateFilter(filterNode)));
        }

        private bool IsUploadQuery { get; }

        private IFilterServerGroupCallback FilterCallback { get; set; }

        /// <summary>
        /// Each read creates a new command. It can execute only when the query has a primary data
        /// source that is not missing, and it opens the picker at that source's key.
        /// </summary>
        public RelayCommand AddMoreFiltersCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        ShowAddFilters(ServerQueryVm.PrimaryDataSource.Key);
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Failed to add more filters", e);
                    }
                },
                    () => ServerQueryVm?.PrimaryDataSource is {IsMissing: false});
            }
        }

        /// <summary>
        /// Removed data sources are unsubscribed first; the remaining and added sources are then
        /// handled by RegisterDataSourceEventHandler.
        /// </summary>
        private void OnDataSourcesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var dataSource in e.OldItems.OfType<NewDataSource>())
                {
                    CollectionChangedEventManager.RemoveHandler(dataSource.Filters, OnFiltersChanged);
                }
            }

            RegisterDataSourceEventHandler();
        }

        /// <summary>
        /// Removing before adding leaves each data source with exactly one OnFiltersChanged
        /// subscription, however often this runs. Filters is rebuilt at the end.
        /// </summary>
        private void RegisterDataSourceEventHandler()
        {
            foreach (var dataSource in ServerQueryVm.DataSources)
            {
                CollectionChangedEventManager.RemoveHandler(dataSource.Filters, OnFiltersChanged);
                CollectionChangedEventManager.AddHandler(dataSource.Filters, OnFiltersChanged);
            }

            BuildFilters();
        }

        private void OnFiltersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildFilters();
        }

        /// <summary>
        /// Keeps existing nodes whose Info equals a current filter, so node state survives
        /// rebuilds. For example, with nodes for X and Y and a new filter Z, the X and Y nodes are
        /// reused and only Z gets a new node.
        /// </summary>
        private void BuildFilters()
        {
            var filters = ServerQueryVm.GetFilters().Select(filter =>
            {
                var filterNode = Filters.FirstOrDefault(node => node.Info == filter);
                if (filterNode is null)
                {
                    // Stays null when the filter is missing or when no entity is found for the
                    // data source name.
                    EntityField entityField = null;
                    if (!filter.IsMissing)
                    {
                        var entity = Atlas.EntityByName(ConnectionName, filter.DataSource.Name);
                        if (entity is not null)
                        {
                            entityField = entity.Fields[filter.Name];
                        }
                    }

                    filterNode = new FilterNode(entityField, this, filter);
                }

                // Every node, new or reused, comes out selected.
                filterNode.IsSelected = true;
                return filterNode;
            }).ToList();

            // Clear and AddRange each raise collection events, so RefreshFiltersView runs after
            // each of them.
            Filters.Clear();
            Filters.AddRange(filters);
        }

        /// <summary>
        /// Hands every node not yet marked to the editor with the chosen layout. Whether it can
        /// execute depends only on CanGenerateFilter and ignores the layout argument.
        /// </summary>
        public RelayCommand<FilterLayoutEditorViewModel> GenerateAllFiltersCommand
        {
            get
            {
                return new RelayCommand<FilterLayoutEditorViewModel>(layout =>
                    {
                        try
                        {
                            // The list is materialised before the loop so the set being changed is
                            // fixed when the command starts, even if the editor's Changed event
                            // refreshes FiltersView midway.
                            var filters = Filters.Where(filterNode => !FilterGenerationEditor.IsGenerateFilter(filterNode)).ToList();
                            foreach (var filter in filters)
                            {
                                FilterGenerationEditor.ChangeFilterLayout(filter, layout);
                            }

                        }
                        catch (Exception e)
                        {
                            this.Atlas.ShowErrorMessage("Unexpected error when trying to mark filters for auto-generation", e);
                        }
                    },
                    (layout) => CanGenerateFilter);
            }
        }

        /// <summary>
        /// Sets "*" on the filter behind every node in Filters, including nodes hidden from
        /// FiltersView.
        /// </summary>
        public RelayCommand SetFilterCriteriaToAllCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        foreach (var filter in Filters)
                        {
                            filter.Info.Criteria = "*";
                        }
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when setting filters criteria", e);
                    }
                });
            }
        }

        private bool CanGenerateFilter
        {
            //only enable generating template if we're in excel
            //and not in upload query
            get
            {
                if (IsUploadQuery)
                    return false;

                return Atlas.State.IsExcel;
            }
        }

        /// <summary>
        /// Detaches the data-source and per-source filter subscriptions that the constructor and
        /// RegisterDataSourceEventHandler attached.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            CollectionChangedEventManager.RemoveHandler(ServerQueryVm.DataSources, OnDataSourcesChanged);
            foreach (var dataSource in ServerQueryVm.DataSources)
                CollectionChangedEventManager.RemoveHandler(dataSource.Filters, OnFiltersChanged);
        }

        /// <summary>
        /// When the client is not logged on, this does nothing and shows no message.
        /// </summary>
        public void ShowAddFilters(string tableKey)
        {
            if (Atlas.Client.IsLoggedOn())
            {
                // Gets this group as its callback, so picks made in the dialog come back through
                // OnFieldAdded and OnFieldRemoved.
                var vm1 = new AddMoreFieldsViewModel(Atlas.GetService(ServerQueryVm.ConnectionName), this,
                    BuildAddMoreFilters(ServerQueryVm).ToList());
                vm1.NavigateTo(tableKey);
                // The navigation stack is reset and holds only the new view model, so the popup
                // always opens at tableKey.
                Callback.AddMoreNavigation.Clear();
                Callback.AddMoreNavigation.Push(vm1);
                Callback.AddMoreNavigation.Active = vm1;
                Callback.ShowPopup(AddMoreFieldsViewModel.GetDialogParameter(Callback.AddMoreNavigation).SetTitle("Add Filters"));
            }
        }

        /// <summary>
        /// Filters is not changed here; it only changes when BuildFilters sees the data sources'
        /// filter collections change.
        /// </summary>
        private void AddFilterFromAddMore(NewFilter filter)
        {
            FilterCallback.AddFilterFromAddMore(filter);
        }

        private void RemoveFilter(NewFilter filter)
        {
            FilterCallback.RemoveFilter(filter);
        }

        /// <summary>
        /// Lists tables for the picker from all of the query's data sources, using the name of the
        /// query's connection.
        /// </summary>
        private IEnumerable<TableInfo> BuildAddMoreFilters(ServerQueryVM serverQueryVm)
        {
            ReadOnlyObservableCollection<NewDataSource> dataSources = serverQueryVm.DataSources;
            string connectionName = serverQueryVm.Connection.Name;
            return AddMoreFieldsViewModel.BuildFilters(Atlas, connectionName, dataSources);
        }

        /// <summary>
        /// Copies range values from a query the user picks on the sheet into this query's data
        /// sources. It starts at the source whose key matches this group's DataSource and walks its
        /// child data sources depth-first.
        /// </summary>
        public RelayCommand CopyFiltersCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        if (Atlas.Client.IsLoggedOn())
                        {
                            // Only the first query found at the picked range is used; with none,
                            // the command does nothing.
                            var result = Atlas.AtlasAddIn.GetQueriesAtSelection(Atlas.Core.PickRange("Select query", IsUploadQuery)).FirstOrDefault();
                            if (result != null)
                            {
                                var dataSource = result.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries).SelectMany(item => item.DataSourcesList).ToList().FirstOrDefault(ds => ds.Key.Equals(this.DataSource.Key));
                                Stack<RalsaZo.Atlas.Common.PCL.Query.DataSource> stackDs = new Stack<RalsaZo.Atlas.Common.PCL.Query.DataSource>();
                                if (dataSource != null)
                                    stackDs.Push(dataSource);

                                // A parent is popped and handled before its children, so a child's
                                // ParentFieldDataSourceKey already resolves when that parent
                                // existed or was created earlier in the walk.
                                while (stackDs.Any())
                                {
                                    dataSource = stackDs.Pop();

                                    foreach (var childDataSource in dataSource.ChildDataSources.Values)
                                    {
                                        stackDs.Push(childDataSource);
                                    }

                                    // Sources whose entity is unknown on this connection are
                                    // skipped, but their children have already been pushed and are
                                    // still visited.
                                    var entity = Atlas.EntityByName(ConnectionName, dataSource.Name);
                                    if (entity != null)
                                    {
                                        var ds = ServerQueryVm.GetDataSource(dataSource.Key);
                                        // A source missing from this query is created under its
                                        // parent, as a relation child or a main-table child
                                        // depending on IsRelationJoin. Without a matching parent
                                        // it is skipped.
                                        if (ds is null)
                                        {
                                            var isRelationJoin = dataSource.IsRelationJoin;
                                            var parentFieldDataSourceKey = dataSource.ParentFieldDataSourceKey;

                                            var parentDs = ServerQueryVm.GetDataSource(parentFieldDataSourceKey);
                                            if (parentDs != null)
                                            {
                                                var dsLabel = dataSource.Label ?? entity.GetLabel();
                                                if (isRelationJoin)
                                                {

                                                    ds = parentDs.CreateRelationChild(dataSource.Name, dsLabel, dataSource.DataSourceType, dataSource.ParentFieldName);
                                                }
                                                else
                                                {
                                                    ds = parentDs.CreateMainTableChild(dataSource.Name, dsLabel, dataSource.DataSourceType, dataSource.ParentFieldName, dataSource.RelatedFieldName);
                                                }

                                                // Join and fetch modes are copied only onto newly
                                                // created sources.
                                                ServerQueryVm.AddDataSource(ds);
                                                ds.JoinMode = dataSource.JoinMode;
                                                ds.FetchMode = dataSource.FetchMode;
                                            }
                                        }

                                        if (ds != null)
                                        {
                                            // Each range field becomes a filter when the entity
                                            // has that field. For example, a field Region with
                                            // value 5 yields criteria "5", and a null value yields
                                            // an empty string.
                                            foreach (var field in dataSource.RangeFields.Values)
                                            {
                                                entity.Fields.TryGetValue(field.Name, out EntityField entityField);
                                                if (entityField != null)
                                                {
                                                    var dsFilter = new NewFilter(ds, entityField);
                                                    dsFilter.Criteria = ((object) field.Value ?? string.Empty).ToString();
                                                    // An existing filter with the same field name is
                                                    // left unchanged, so copying never overwrites
                                                    // criteria already set.
                                                    if (ds.GetFilter(field.Name) == null)
                                                    {
                                                        ds.AddFilter(dsFilter);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    
                                }
                            }

                        }
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Failed to copy filters from query", e);
                    }
                });
            }
        }

        /// <summary>
        /// Deletes every filter from every data source; each removal raises OnFiltersChanged and
        /// rebuilds Filters.
        /// </summary>
        public RelayCommand RemoveAllCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Each source is looped over a copy of its filters, so RemoveFilter can
                        // change source.Filters during the loop.
                        foreach (NewDataSource source in ServerQueryVm.DataSources)
                            foreach (var filterInfo in source.Filters.ToList())
                                source.RemoveFilter(filterInfo);
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Failed to remove all filters", e);
                    }
                });
            }
        }

        /// <summary>
        /// Keeps all filters but sets their criteria to empty. It works on the data sources'
        /// filters, not on the nodes, so it also covers filters that have no node.
        /// </summary>
        public RelayCommand ClearAllCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        List<NewFilter> filterList = new List<NewFilter>();
                        foreach (NewDataSource source in ServerQueryVm.DataSources)
                        {
                            filterList.AddRange(source.Filters);
                        }

                        foreach (NewFilter filter in filterList)
                        {
                            filter.Criteria = string.Empty;
                        }
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Failed to clear all filters", e);
                    }
                });
            }
        }

        #region event callback

        void IFilterNodeCallback.OnAddField(FilterNode filterNode)
        {
        }

        /// <summary>
        /// Removal goes through the filter callback; the node leaves Filters only when the data
        /// source's filters change.
        /// </summary>
        void IFilterNodeCallback.OnRemoveField(FilterNode filterNode)
        {
            filterNode.IsSelected = true;
            RemoveFilter(filterNode.Info);
        }

        void IFilterNodeCallback.OnBrowseMainTable(FilterNode filterNode)
        {

        }

        void IFilterNodeCallback.OnEditProperties(FilterNode filterNode)
        {
            FilterCallback.OnEditFilter(filterNode);
        }

        void IFilterNodeCallback.OnPickFilter(FilterNode node)
        {
            try
            {
                // The picker is labelled with the node's label; a null or empty result means
                // nothing was picked and the current criteria stay.
                var criteria = Atlas.Core.PickRange(node.Label, IsUploadQuery);
                if (!string.IsNullOrEmpty(criteria))
                {
                    node.Info.Criteria = criteria;
                }
            }
            catch (Exception e)
            {
                Atlas.ShowErrorMessage("Failed to pick filter value", e);
            }
        }

        bool IFilterNodeCallback.CanGenerateFilter => CanGenerateFilter;

        FilterGenerationTemplateEditorViewModel IFilterNodeCallback.GetFilterGenerationEditor()
        {
            return FilterGenerationEditor;
        }

        #endregion
        
        #region ServerGroup

        public bool IsPrimaryMasterQuery { get; }
        /// <summary>
        /// The base class's add-more action opens the same filter picker.
        /// </summary>
        public override RelayCommand AddMoreCommand => AddMoreFiltersCommand;

        /// <summary>
        /// Matches by data-source key and field name. First throws when no node matches, and that
        /// exception is not caught here.
        /// </summary>
        public override void OnFieldRemoved(FieldInfo fieldInfo, TableInfo table)
        {
            string dsKey = table.Key;
            string fieldName = fieldInfo.Name;

            var toRemove = Filters.First(node => node.Info.IsEqual(dsKey, fieldName));
            RemoveFilter(toRemove.Info);
        }

        public override void OnFieldAdded(FieldInfo fieldInfo, TableInfo table)
        {
            string dsKey = table.Key;
            // Builds the filter against the data source looked up by the table's key and hands it
            // to the callback, like other add-more picks.
            NewFilter newFilter = new (ServerQueryVm.GetDataSource(dsKey), fieldInfo.EntityField);
            AddFilterFromAddMore(newFilter);
        }

        /// <summary>
        /// Filters are not limited to numeric fields.
        /// </summary>
        public override bool IsNumericOnly => false;

        #endregion
    }
}
