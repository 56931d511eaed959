/*
 * Backs the inspector's filters tab: it turns a client query into connection groups of server
 * groups, each holding filter nodes, and answers lookups over that tree. Add and remove requests
 * come from the properties editor (through AddRemoveFilterOperations) and from server groups
 * (through IFilterServerGroupCallback), and all of them end at the filter's own data source.
 * LoadQuery must run before node lookups, validation of edit fields or browsing can find anything.
 * The template editor shares this instance as its callback, and the current query is read through
 * the GetQuery delegate.
 */
namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using RalsaZo.Atlas.Common.PCL;

    using GalaSoft.MvvmLight;

    using RalsaZo.Atlas.Controls.MVM.FilterGeneration.AddIn;
    using RalsaZo.Atlas.Controls.MVM.FilterGeneration.ViewModel;
    using RalsaZo.Atlas.Controls.MVM.Common;
    using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
    using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.Filter;
    using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
    using RalsaZo.Atlas.Controls.MVM.Wizards.Query.Presentation;

    public class FilterInspectorViewModel : InspectorEditFieldsViewModelBase, IInspectorTabValidation, FilterGenerationTemplateEditorViewModel.ICallback, IFilterServerGroupCallback, IInspectorTabItem
    {
        public FilterInspectorViewModel(IAtlasController atlas, InspectorViewModel inspector)
            : base(atlas, inspector, InspectorTab.Filter)
        {
            Inspector = inspector;
            // Validation runs InnerValidate on demand, so issues are always computed from the
            // inspector's current query.
            this.Validation = new InspectorValidation(this.InnerValidate);
            this.AddRemoveFilterOperations = new FilterEditorCallbacks(this.OnAddFilterFromProperties, this.OnRemoveFilterFromFilters);

            // The editor receives this instance as its ICallback, so its node and query-info
            // lookups are answered from the Connections tree built by LoadQuery.
            FilterGenerationEditor = new FilterGenerationTemplateEditorViewModel(Atlas, this);
            // The query is read at each call rather than captured here, so QueryVm follows
            // whatever query the inspector holds at that moment.
            GetQuery = () => Inspector.ClientQueryVm;
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title => AtlasLabel.Instance.Filters;

        /// <summary>
        /// Gets the validation.
        /// </summary>
        public InspectorValidation Validation { get; }
        
        /// <summary>
        /// Validates the form.
        /// </summary>
        /// <returns>
        /// The <see cref="List{String}"/>.
        /// </returns>
        private List<string> InnerValidate()
        {
            // Any failure while checking is reported as an issue carrying the error's message, so
            // the filters are not taken as valid.
            try
            {
                return ClientQueryVMValidation.CheckFilterIssues(this.Inspector.ClientQueryVm, this.Inspector.Atlas);
            }
            catch (Exception ex)
            {
                return new List<string> { ex.Message };
            }
        }
        
        /// <summary>
        /// Gets the inspector.
        /// </summary>
        private InspectorViewModel Inspector { get; }

        /// <summary>
        /// Holds one ConnectionGroup per distinct connection name, rebuilt by LoadQuery.
        /// </summary>
        public ObservableCollection<ConnectionGroup> Connections { get; } = new ObservableCollection<ConnectionGroup>();

        public FilterGenerationTemplateEditorViewModel FilterGenerationEditor { get; }

        private IEnumerable<FilterServerGroup> GetServerGroups()
        {
            // The cast throws if a server group is not a FilterServerGroup; LoadQuery only adds
            // that type.
            return this.Connections.SelectMany(con => con.ServerQueries).Cast<FilterServerGroup>();
        }

        public void OnBrowseFilterTable(NewFilter filter)
        {
            try
            {
                // Matches with IsEqual on the node's Info, and the first group holding such a node
                // wins; when none matches, the null-conditional call makes browsing a no-op.
                var serverGroup = this.GetServerGroups().FirstOrDefault(serverItem => serverItem.Filters.Any(item => item.Info.IsEqual(filter)));
                serverGroup?.ShowAddFilters(filter.DataSource.Key);
            }
            catch (Exception ex)
            {
                this.Inspector.Atlas.ShowErrorMessage("Failed to browse filter's table", ex);
            }
        }

        public IEnumerable<FilterNode> GetAllFilterNodes()
        {
            // Flattens connection, then server, then filter nodes, keeping collection order at
            // each level.
            return this.Connections.SelectMany(connection => connection.ServerQueries.Cast<FilterServerGroup>(), (connection, server) => new { connection, server }).SelectMany(a => a.server.Filters,
                (a, filterNode) => filterNode );
        }
        public void LoadQuery(ClientQueryVM queryVm)
        {
            // Clearing first keeps a reload from appending duplicate groups.
            this.Connections.Clear();
            List<FilterServerGroup> newGroup = new List<FilterServerGroup>();
            for (int i = 0; i < queryVm.ServerQueryVms.Count; i++)
            {
                ServerQueryVM serverQuery = queryVm.ServerQueryVms[i];
                FilterServerGroup filterGroup = new FilterServerGroup(
                    false, 
                    serverQuery, 
                    this, 
                    Inspector,
                    queryVm.MasterQueryVms[0].Id.Equals(serverQuery.MasterQueryVmId));
                newGroup.Add(filterGroup);
            }
            // GroupBy keeps first-seen order, so servers A (conn X), B (conn Y) and C (conn X)
            // yield X:[A,C] then Y:[B].
            IEnumerable<IGrouping<string, FilterServerGroup>> conGrouping = newGroup.GroupBy(c => c.ServerQueryVm.Connection.Name);
            foreach(IGrouping<string, FilterServerGroup> groups in conGrouping)
            {
                // The group's service is taken from its first member only.
                ConnectionGroup con = new ConnectionGroup(groups.First().ServerQueryVm.Connection.Service);
                con.ServerQueries.AddRange(groups);
                this.Connections.Add(con);
            }

            this.FilterGenerationEditor.Load(queryVm);
        }        

        private void AddFilter(NewFilter filter)
        {
            filter.DataSource.AddFilter(filter);
        }

        private void RemoveFilter(NewFilter filter)
        {
            filter.DataSource.RemoveFilter(filter);
        }

        
        /// <summary>
        /// Gets the filter edit fields.
        /// </summary>
        /// <returns>
        /// The <see cref="List{IEditField}"/>.
        /// </returns>
        protected override List<IEditField> GetEditFields()
        {
            // The cast of a null node yields null, and the Where drops it, so only non-null nodes
            // become edit fields.
            return this.GetAllFilterNodes().Select(filterNode => new { filterNode, editField = (IEditField)filterNode }).Where(a => a.editField != null).Select(a => a.editField).ToList();
        }
        
        /// <summary>
        /// Removes dirty flag and performs cleanup.
        /// </summary>
        public override void Cleanup()
        {
            // Children are every server group plus the template editor.
            foreach (ViewModelBase child in this.GetLogicalViewModelChildren())
            {
                child.Cleanup();
            }

            this.FilterGenerationEditor.Cleanup();
        }

        private IEnumerable<ViewModelBase> GetLogicalViewModelChildren()
        {
            foreach (ServerGroup group in this.Connections.SelectMany(con => con.ServerQueries))
            {
                yield return group;
            }

            yield return this.FilterGenerationEditor;
        }

        /// <summary>
        /// Settable so the sample builder can point the view model at its own query.
        /// </summary>
        private Func<ClientQueryVM> GetQuery { get; set; }

        public ClientQueryVM QueryVm => GetQuery.Invoke();

        FilterNode FilterGenerationTemplateEditorViewModel.ICallback.GetFilterNode(NewFilter filter)
        {
            // The object cast forces a reference comparison, so only the very same filter instance
            // matches, unlike the IsEqual match used when browsing.
            return this.GetAllFilterNodes().FirstOrDefault(node => (object)node.Info == filter);
        }

        FilterGeneratorQueryInfo FilterGenerationTemplateEditorViewModel.ICallback.GetQueryInfo()
        {
            // A formula query takes precedence over a report presentation; anything else is
            // reported as another kind of query.
            if(this.QueryVm.IsFormula)
                return FilterGeneratorQueryInfo.CreateFormulaQuery();
            if(QueryVm.Presentation is NewReportPresentationBase reportVm)
                return FilterGeneratorQueryInfo.CreateReportQuery(reportVm.Properties.ReportInsertType);
            return FilterGeneratorQueryInfo.CreateOtherQuery();
        }

        #region [====== AddRemoveFilterOperations ======]

        /// <summary>
        /// Gets the add remove filter operations.
        /// </summary>
        public IEditFilterNodeOperations AddRemoveFilterOperations { get; }

        /// <summary>
        /// Called when [add filter from properties].
        /// </summary>
        /// <param name="filter">
        /// The filter.
        /// </param>
        private void OnAddFilterFromProperties(NewFilter filter)
        {
            try
            {
                this.AddFilter(filter);
                // The tab is brought forward before the new node is searched for and opened for
                // editing.
                Inspector.ActivateTab(InspectorTab.Filter);

                // Matches by Equals on the node's Filter; when no node matches, the filter stays
                // added but no editor opens.
                var matchedFilter = this.GetAllFilterNodes().FirstOrDefault(node => node.Filter.Equals(filter));
                if (matchedFilter != null)
                {
                    this.OnEditFilter(matchedFilter);
                }

            }
            catch (Exception ex)
            {
                Inspector.Atlas.ShowErrorMessage("Failed to add filter", ex);
            }
        }

        /// <summary>
        /// Called when [remove filter from filters].
        /// </summary>
        /// <param name="filter">
        /// The filter.
        /// </param>
        private void OnRemoveFilterFromFilters(NewFilter filter)
        {
            try
            {
                this.RemoveFilter(filter);
                Inspector.ActivateTab(InspectorTab.Filter);
                // Tells the inspector an edit field left this tab after the data source has
                // dropped it.
                Inspector.OnEditFieldRemoved(InspectorTab.Filter);
            }
            catch (Exception ex)
            {
                Inspector.Atlas.ShowErrorMessage("Failed to remove filter", ex);
            }
        }
        
        
        /// <summary>
        /// Called when [edit filter].
        /// </summary>
        /// <param name="filterNode">
        /// The filter node.
        /// </param>
        public void OnEditFilter(IEditField filterNode)
        {
            this.EditField(filterNode);
        }

        void IFilterServerGroupCallback.AddFilterFromAddMore(NewFilter filter)
        {
            // Unlike OnAddFilterFromProperties, this neither activates the tab nor opens an
            // editor.
            this.AddFilter(filter);
        }

        void IFilterServerGroupCallback.RemoveFilter(NewFilter filter)
        {
            RemoveFilter(filter);
        }

        FilterGenerationTemplateEditorViewModel IFilterServerGroupCallback.GetFilterGenerationEditor()
        {
            return this.FilterGenerationEditor;
        }

        #endregion

        /// <summary>
        /// Gets a value indicating whether is master query.
        /// </summary>
        public bool IsPrimaryMasterQuery { get; }


        /// <summary>
        /// Each access creates a fresh builder and view model for design-time data.
        /// </summary>
        public static SampleBuilder Sample
        {
            get { return new SampleBuilder(); }
        }

        public bool IsVisible => true;

        public class SampleBuilder
        {
            private FilterInspectorViewModel vm;
            ClientQueryVM _clientQueryVm;
            public SampleBuilder()
            {
                try
                {
                    // The view model is built without controller or inspector; if construction
                    // fails, SafeRun yields null and the assignment to GetQuery below throws.
                    vm = SafeRun(() => new FilterInspectorViewModel(null, null));
                    _clientQueryVm = new ClientQueryVM();

                    vm.GetQuery = () => _clientQueryVm;
                }
                catch (Exception ex)
                {
                    // Errors are recorded for the designer, then rethrown as a plain exception
                    // carrying the full text.
                    DesignTimeLocator.Instance.AddError(ex);
                    throw new Exception(ex.ToString());
                }
            }

            public FilterInspectorViewModel ViewModel => vm;

            /// <summary>
            /// Records any failure for the designer and returns the type's default instead of
            /// throwing.
            /// </summary>
            private T SafeRun<T>(Func<T> action)
            {
                try
                {
                    return action();
                }
                catch (Exception ex)
                {
                    DesignTimeLocator.Instance.AddError(ex);
                    return default(T);
                }
            }

            /// <summary>
            /// Each indexed string starts a connection sample builder whose completion callback
            /// adds the built group to the view model and returns this builder for further
            /// chaining.
            /// </summary>
            public IndexerCallback<ConnectionGroup.SampleBuilder<SampleBuilder>, string> AddConnection => new IndexerCallback<ConnectionGroup.SampleBuilder<SampleBuilder>, string>(value => this.SafeRun(() => new ConnectionGroup.SampleBuilder<SampleBuilder>(conGroup => { vm.Connections.Add(conGroup); return this; }, value)));
        }
    }
}
