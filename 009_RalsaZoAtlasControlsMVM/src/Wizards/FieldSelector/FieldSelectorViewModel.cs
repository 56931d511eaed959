/*
 * Drives the field-selection step of the report wizard and keeps a local list of field nodes in
 * step with a server query object. LoadQuery builds a node for every field of the query's primary
 * table, or only its numeric fields, and marks the default auto-report subset. LoadSelection
 * rebuilds SelectedFields from the query's own selected list and reuses the primary nodes, so a
 * node's IsSelected flag shows in every list that holds it. User actions (add, remove, move,
 * search, browse related tables, edit properties) change both the node lists and the query. A weak
 * handler reloads the selection whenever the query's selected list changes, and dialogs and the
 * Next step go through the callback, which also supplies the controller.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.FieldEditors;
using RalsaZo.Atlas.Controls.MVM.QueryPropertiesEditor;
using RalsaZo.Atlas.Controls.MVM.Wizards.AddMoreFields;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using FieldNode = RalsaZo.Atlas.Controls.MVM.Wizards.Common.FieldNode;
using IFieldNodeCallback = RalsaZo.Atlas.Controls.MVM.Wizards.Common.IFieldNodeCallback;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.CompositeField;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.DataField;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.Filter;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldSelector
{
    /// <summary>
    /// Implements the callbacks that field nodes, the add-fields dialog and the properties editor
    /// call back into, so their changes to the selection pass through OnAddField and OnRemoveField.
    /// </summary>
    public class FieldSelectorViewModel : ViewModelBase, IFocusSearchBoxCallback, IAddMoreFieldsCallback, IHelpSource, IFieldNodeCallback, IFieldPropertiesEditorNavigation
    {
        /// <summary>
        /// When callback is null, as in the sample view models, Atlas is null as well. State, help,
        /// query and selection are then not loaded, and the lists stay empty until the caller fills
        /// them.
        /// </summary>
        public FieldSelectorViewModel(IFieldSelectorCallback callback, ServerQueryVM serverQueryMv, bool numericFieldsOnly, IList<IQueryProperties> additionalProperties)
        {
            AdditionalProperties = additionalProperties;
            Callback = callback;
            AddMoreNavigation = new Navigation();
            ActiveViewState = CommonViewState.Normal;
            NextLabel = FieldsNextLabel;
            
            ServerQueryMv = serverQueryMv;
            IsNumericOnly = numericFieldsOnly;
            if (Callback != null)
            {
                State = Atlas.State;

                Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.ReportWizard.Fields);
                LoadQuery();
                LoadSelection();
            }

            // The Hide and Unhide lambdas read FieldPropertiesDialogParameter only when they are
            // invoked, so they work even though that parameter is assigned in the next statement.
            FieldPropertiesEditor = new FieldPropertiesEditorViewModel(Atlas, false)
            {
                BrowseFieldTableAction = OnBrowseFieldTable,
                UnhideAction = () => FieldPropertiesDialogParameter.Unhide(),
                HideAction = () => FieldPropertiesDialogParameter.Hide(),
                Navigation = this,
            };
            // Closing the dialog clears every IsEditing flag, so Next and Back in the editor find
            // no stale current field afterwards.
            FieldPropertiesDialogParameter = ShowDialogParameter.CreatePaneModal(FieldPropertiesEditor)
                .SetTitle("Field Properties")
                .OnClose(ClearEditingFlags);

            // A weak subscription, so the list does not keep this view model alive. Each add,
            // remove, move or reset re-raises the two availability flags, which depend on
            // IsSelected values that change alongside the list.
            CollectionChangedEventManager.AddHandler(SelectedFields, OnSelectedFieldsChanged);
        }

        private void OnSelectedFieldsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => HasAvailableAutoReportFields);
            RaisePropertyChanged(() => HasAvailableFields);
        }

        private IList<IQueryProperties> AdditionalProperties { get; }
        
        private Navigation AddMoreNavigation { get; }
        Navigation IAddMoreFieldsCallback.RootNavigation => AddMoreNavigation;

        /// <summary>
        /// Finds the selected node by data source key and field name. First throws if none matches,
        /// and nothing catches it here; OnRemoveField then updates both the node list and the
        /// query.
        /// </summary>
        void IAddMoreFieldsCallback.OnFieldRemoved(FieldInfo fieldInfo, TableInfo table)
        {
            string dsKey = table.Key;
            string fieldName = fieldInfo.Name;
            FieldNode node = SelectedFields.First(n => n.Info.IsEqual(dsKey, fieldName));
            OnRemoveField(node);
        }

        void IAddMoreFieldsCallback.OnFieldAdded(FieldInfo fieldInfo, TableInfo table)
        {
            string dsKey = table.Key;
            NewDataSource ds = ServerQueryMv.GetDataSource(dsKey);
            string fieldName = fieldInfo.Name;
            FieldNode fieldNode;
            // A primary table field reuses its node in AllFields, so the selection also shows in
            // the full list and in search results. A field of a joined table gets a fresh node
            // bound to a new FieldVM for that data source, and OnAddField ignores a node already
            // selected.
            if (dsKey.Equals(PrimaryDataSource.Key))
            {
                fieldNode = AllFields.FirstOrDefault(n => n.Name.Equals(fieldName))
                    ?? CreateFieldNode(fieldInfo.EntityField, new FieldVM(ds, fieldInfo.EntityField));
            }
            else
            {
                fieldNode = CreateFieldNode(fieldInfo.EntityField, new FieldVM(ds, fieldInfo.EntityField));
            }
            OnAddField(fieldNode);
        }

        public bool IsNumericOnly { get; }


        public HelpViewModel Help { get; }

        private FieldPropertiesEditorViewModel FieldPropertiesEditor { get; set; }
        private ShowDialogParameter FieldPropertiesDialogParameter { get; set; }

        /// <summary>
        /// Rebuilds SelectedFields in the order of the query's selected list, so both lists share
        /// indices. Example: the query holds primary field Amount and joined field Customer.Name.
        /// Amount reuses its AllFields node, Customer.Name gets a new node from the joined entity,
        /// and both are flagged selected and loaded from their FieldVM.
        /// </summary>
        private void LoadSelection()
        {
            List<FieldNode> fields = new List<FieldNode>();
            // clear the selected flag in 'all fields' collection
            foreach (FieldNode fieldInfo in AllFields)
            {
                // Resetting first means primary nodes no longer in the query show as unselected
                // after the rebuild.
                fieldInfo.IsSelected = false;
            }
            // iterate the server query selected fields and configure 'all fields'
            foreach (FieldVM fieldVm in ServerQueryMv.SelectedFields)
            {
                FieldNode fieldNode;
                if (fieldVm.DataSource.Key.Equals(PrimaryDataSource.Key))
                {
                    // A primary field with no node, such as one left out by the numeric-only
                    // filter, gets a standalone node with no entity field so it still appears in
                    // the selection.
                    if (PrimaryFieldsLookup.ContainsKey(fieldVm.Name))
                    {
                        fieldNode = PrimaryFieldsLookup[fieldVm.Name];
                    }
                    else
                    {
                        fieldNode = new FieldNode(null, this, fieldVm) { Name = fieldVm.Name };
                    }
                }
                else
                {
                    // Joined fields are looked up in the entity named by their data source on the
                    // current connection, so that entity must hold a field of this name.
                    EntityField field = Atlas.EntityByName(Connection.Name, fieldVm.DataSource.Name).Fields[fieldVm.Name];
                    fieldNode = CreateFieldNode(field, fieldVm);
                }
                fieldNode.IsSelected = true;
                fieldNode.LoadInfo(fieldVm);
                fields.Add(fieldNode);
            }

            // The collection is refilled in place rather than replaced, because the view and the
            // availability handler are bound to this one instance.
            SelectedFields.Clear();
            SelectedFields.AddRange(fields);

            // A copy taken on the calling thread, so the background loop iterates a fixed list
            // instead of the observable collections.
            List<FieldNode> fieldNodes = SelectedFields.Concat(AllFields).ToList();

            // Order matters. Load main tables AFTER adding the selected fields.
            Task.Run(() =>
            {
                // The first failed lookup ends the loop, which leaves later nodes without a main
                // table, and it is reported once through the controller.
                try
                {
                    foreach (FieldNode fieldNode in fieldNodes)
                    {
                        fieldNode.MainTable = Atlas.MainTable(Connection.Name, fieldNode.Info.DataSource.Name, fieldNode.Name);
                    }
                }
                catch (Exception exc)
                {
                    Atlas.ShowErrorMessage($"Failed to retrieve main table for '{exc}'");
                }
            });
        }


        /// <summary>
        /// Builds primary nodes only on the first call or when the query's connection or primary
        /// data source has changed. On the first call Connection is null, so the test always
        /// passes. Nodes are appended to AllFields.
        /// </summary>
        private void LoadQuery()
        {
            RegisterQueryChangedHandler();
            
            bool isPrimaryDataSourceChanged = !string.Equals(PrimaryDataSource?.Key, ServerQueryMv.PrimaryDataSource.Key);
            
            if (Connection?.EqualsConnection(ServerQueryMv.Connection.Name) != true || isPrimaryDataSourceChanged)
            {
                Connection = ServerQueryMv.Connection.Service;
                PrimaryDataSource = ServerQueryMv.PrimaryDataSource;

                PrimaryEntity = Atlas.EntityByName(Connection.Name, PrimaryDataSource.Name);

                if (PrimaryEntity != null)
                {
                    foreach (EntityField ef in PrimaryEntity.Fields.Values)
                    {
                        if (!IsNumericOnly || ef.GetFieldType().IsNumeric())
                        {
                            FieldNode node = CreateFieldNode(ef, new FieldVM(PrimaryDataSource, ef));
                            AllFields.Add(node);
                        }
                    }

                    // Node names must be unique, since ToDictionary throws on a duplicate key.
                    PrimaryFieldsLookup = AllFields.ToDictionary(node => node.Name);

                    // Only default auto-report fields that passed the numeric filter become
                    // auto-report nodes, because the others have no entry in the lookup.
                    foreach (EntityField ef in PrimaryEntity.GroupFieldsDefault("AutoReport"))
                    {
                        if (PrimaryFieldsLookup.ContainsKey(ef.GetName()))
                        {
                            FieldNode node = PrimaryFieldsLookup[ef.GetName()];
                            AutoReportFields.Add(node);
                            node.IsAutoReport = true;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Removing before adding stops repeated LoadQuery calls from subscribing twice. The weak
        /// manager means the query does not keep this object alive if Cleanup is never called.
        /// </summary>
        private void RegisterQueryChangedHandler()
        {
            if (ServerQueryMv != null)
            {
                CollectionChangedEventManager.RemoveHandler(ServerQueryMv.SelectedFields, OnQueryFieldsChanged);
                CollectionChangedEventManager.AddHandler(ServerQueryMv.SelectedFields, OnQueryFieldsChanged);
            }
        }
        
        /// <summary>
        /// Any change to the query's selected list, including changes made by this class, rebuilds
        /// the whole selection.
        /// </summary>
        private void OnQueryFieldsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            LoadSelection();
        }

        /// <summary>
        /// Detaches from the query, so later query changes no longer rebuild this selection.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            
            if (ServerQueryMv != null)
            {
                CollectionChangedEventManager.RemoveHandler(ServerQueryMv.SelectedFields, OnQueryFieldsChanged);
            }
        }
        
        public override string ToString()
        {
            return ($"FieldSelector ({GetHashCode()}): {(Callback != null ? "Has callback" : "No callback")}");
        }

        private string FieldsNextLabel => AtlasLabel.Instance.Next;

        /// <summary>
        /// Maps a field name to its primary node; LoadQuery fills it, and LoadSelection and the
        /// auto-report setup read it.
        /// </summary>
        private Dictionary<string, FieldNode> PrimaryFieldsLookup { get; set; }

        public NewDataSource PrimaryDataSource { get; set; }
        private Entity PrimaryEntity { get; set; }

        /// <summary>
        /// The default auto-report subset of AllFields, holding the same node instances.
        /// </summary>
        public List<FieldNode> AutoReportFields { get; } = new List<FieldNode>();

        /// <summary>
        /// Holds nodes for the primary table only, since joined-table fields are never added here,
        /// so Search and the add-all commands cover just that table.
        /// </summary>
        public List<FieldNode> AllFields { get; } = new List<FieldNode>();

        /// <summary>
        /// Mirrors the query's selected fields, in the same order.
        /// </summary>
        public ObservableCollection<FieldNode> SelectedFields { get; } = new ObservableCollection<FieldNode>();

        public ObservableCollection<FieldNode> SearchResult { get; } = new ObservableCollection<FieldNode>();

        public SnippetsLibrarySelectorViewModel SnippetsLibrary { get; set; }

        public ServiceViewModel Connection { get; set; }

        private IFieldSelectorCallback _callback;
        public IFieldSelectorCallback Callback
        {
            get { return _callback; }
            set { Set(() => Callback, ref _callback, value); }
        }

        public RelayCommand NextCommand => new RelayCommand(NextExecute, NextCanExecute);

        public string SnippetsTabNextLabel { get; set; }

        private string _nextLabel;
        public string NextLabel
        {
            get { return _nextLabel; }
            set { Set(() => NextLabel, ref _nextLabel, value); }
        }

        /// <summary>
        /// On the snippets tab, Next loads the chosen snippet instead of leaving the step;
        /// otherwise the callback's OnNext advances the wizard. Any error goes to the controller's
        /// message box.
        /// </summary>
        private void NextExecute()
        {
            try
            {
                if (IsSnippetsSupported)
                {
                    if (IsSnippetTabActive && SnippetsLibrary != null)
                    {
                        if (SnippetsLibrary.LoadSnippetCommand.CanExecute(null))
                        {
                            SnippetsLibrary.LoadSnippetCommand.Execute(null);
                        }
                    }
                    else
                    {
                        FieldsNextExecute();
                    }
                }
                else
                {
                    FieldsNextExecute();
                }
            }
            catch (Exception exc)
            {
                Atlas.ShowErrorMessage("Unexpected error when going Next", exc);
            }
        }

        /// <summary>
        /// Mirrors NextExecute. When the snippets tab is active but no library is set, the fields
        /// rule applies instead.
        /// </summary>
        private bool NextCanExecute()
        {
            if (IsSnippetsSupported)
            {
                if (IsSnippetTabActive && SnippetsLibrary != null)
                {
                    return SnippetsLibrary.LoadSnippetCommand.CanExecute(null);
                }
                return FieldsNextCanExecute();
            }
            else
            {
                return FieldsNextCanExecute();
            }
        }

        /// <summary>
        /// Blocks leaving the step while any selected field is flagged missing. An empty selection
        /// passes, because All returns true for no items.
        /// </summary>
        private bool FieldsNextCanExecute()
        {
            return SelectedFields.All(item => !item.Info.IsMissing);
        }

        private void FieldsNextExecute()
        {
            Callback.OnNext();
        }

        private ServerQueryVM ServerQueryMv { get; }

        /// <summary>
        /// Sample view model. Rethrowing as a new Exception built from ToString puts the whole
        /// inner exception and its trace into the message text.
        /// </summary>
        public static FieldSelectorViewModel SampleNormal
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

        /// <summary>
        /// The same sample in search view, with the first two fields as the results.
        /// </summary>
        public static FieldSelectorViewModel SampleSearch
        {
            get
            {
                try
                {
                    FieldSelectorViewModel vm = CreateSample();
                    vm.SearchResult.AddRange(vm.AllFields.Take(2));
                    vm.ActiveViewState = CommonViewState.Search;
                    return vm;
                }
                catch (Exception e)
                {
                    throw new Exception(e.ToString());
                }
            }
        }

        private string _filterText;
        public string FilterText
        {
            // Null reads as empty, so Search and bindings never see null. Setting the text does
            // not run a search; that waits for BeginSearchCommand.
            get { return _filterText ?? ""; }
            set { SetFilterText(value); }
        }

        #region AddMore command


        /// <summary>
        /// Opens on the primary data source with the relations tab active, so related tables can be
        /// joined.
        /// </summary>
        public RelayCommand AddMoreCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        ShowAddMoreFields(ServerQueryMv.PrimaryDataSource.Key, true);
                    }
                    catch (Exception exc)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when adding more fields", exc);
                    }
                });
            }
        }

        private void AddMoreForDataSource(string dataSourceKey)
        {
            ShowAddMoreFields(dataSourceKey, false);
        }

        /// <summary>
        /// Does nothing when the client is not logged on. Each call resets the navigation stack to
        /// one new dialog built from all of the query's current data sources, then jumps to the
        /// given data source when a key is supplied.
        /// </summary>
        private void ShowAddMoreFields(string dataSourceKey, bool isShowRelationsTab)
        {
            if (Atlas.Client.IsLoggedOn())
            {
                AddMoreFieldsViewModel vm = new AddMoreFieldsViewModel(Atlas.GetService(Connection.Name), this, BuildAddMoreFields(ServerQueryMv.DataSources).ToList());
                if (isShowRelationsTab)
                {
                    vm.ActiveDataSourceFieldSelector.ActivateRelationsTab();
                }

                AddMoreNavigation.Clear();
                AddMoreNavigation.Push(vm);
                AddMoreNavigation.Active = vm;
                if (!string.IsNullOrEmpty(dataSourceKey))
                {
                    vm.NavigateTo(dataSourceKey);
                }
                Callback.ShowPopup(AddMoreFieldsViewModel.GetDialogParameter(AddMoreNavigation).SetTitle("Add Fields"));
            }
        }

        #endregion

        /// <summary>
        /// Applies the same indices to both lists, which holds because SelectedFields follows the
        /// query's order. If the query's list raises a change, OnQueryFieldsChanged also rebuilds
        /// SelectedFields from it.
        /// </summary>
        public RelayCommand<DragMoveParameter> MoveCommand
        {
            get
            {
                return new RelayCommand<DragMoveParameter>(move =>
                {
                    try
                    {
                        SelectedFields.Move(move.From, move.To);
                        ServerQueryMv.SelectedFields.Move(move.From, move.To);
                    }
                    catch (Exception exc)
                    {
                        Atlas.ShowErrorMessage("Failed to move the fields", exc);
                    }
                });
            }
        }

        private bool _isSnippetTabActive;
        public bool IsSnippetTabActive
        {
            get { return _isSnippetTabActive; }

            // SnippetsTabNextLabel is read at the moment the tab becomes active; leaving the tab
            // restores the standard label.
            set
            {
                Set(() => IsSnippetTabActive, ref _isSnippetTabActive, value);
                if (value)
                {
                    NextLabel = SnippetsTabNextLabel;
                }
                else
                {
                    NextLabel = AtlasLabel.Instance.Next;
                }
            }
        }

        private bool _isSnippetsSupported;
        public bool IsSnippetsSupported
        {
            get { return _isSnippetsSupported; }
            set { Set(() => IsSnippetsSupported, ref _isSnippetsSupported, value); }
        }

        /// <summary>
        /// Adds the joined table to the query's data sources and then links it as a child of its
        /// parent data source.
        /// </summary>
        void IAddMoreFieldsCallback.OnJoinMainTable(TableInfo mainTable)
        {
            string parentDataSourceKey = mainTable.ParentDataSource.Key;
            NewDataSource parentDataSource = ServerQueryMv.GetDataSource(parentDataSourceKey);
            NewDataSource childDataSource = mainTable.Info;
            ServerQueryMv.AddDataSource(childDataSource);
            parentDataSource.ChildDataSources.Add(childDataSource);
        }

        void IAddMoreFieldsCallback.OnDeleteTable(TableInfo @table)
        {
            ServerQueryMv.DeleteDataSource(table.Info);
            // Rebuilt after the delete, so SelectedFields matches whatever fields the query still
            // holds.
            LoadSelection();
        }

        public ApplicationState State { get; set; }

        /// <summary>
        /// Null whenever Callback is null.
        /// </summary>
        public IAtlasController Atlas
        {
            get
            {
                return Callback?.Atlas;
            }
        }

        /// <summary>
        /// The IsSelected guard makes adding idempotent: a node already selected is neither listed
        /// twice nor sent to the query again. The field is tagged with the query Id before the
        /// query receives it.
        /// </summary>
        public void OnAddField(FieldNode fieldNode)
        {
            if (!fieldNode.IsSelected)
            {
                fieldNode.IsSelected = true;
                SelectedFields.Add(fieldNode);
                FieldVM fieldVm = fieldNode.Info;
                fieldVm.ServerQueryVmId = ServerQueryMv.Id;
                ServerQueryMv.AddField(fieldVm);
            }
        }

        /// <summary>
        /// The same guard for removal: unselected nodes are ignored, which lets RemoveAllCommand
        /// pass every node.
        /// </summary>
        public void OnRemoveField(FieldNode fieldNode)
        {
            if (fieldNode.IsSelected)
            {
                fieldNode.IsSelected = false;
                SelectedFields.Remove(fieldNode);
                FieldVM fieldVm = fieldNode.Info;
                ServerQueryMv.RemoveField(fieldVm);
            }
        }

        /// <summary>
        /// Opens the add-fields dialog on the table this field refers to, creating the join first
        /// if needed. MainTable is filled by the background task in LoadSelection, so it may still
        /// be null, and the resulting exception is shown as an error.
        /// </summary>
        public void OnBrowseMainTable(FieldNode fieldNode)
        {
            try
            {
                Entity mainTable = fieldNode.MainTable;
                string mainTableName = mainTable.GetName();
                string mainTableLabel = mainTable.GetLabel();
                DataSourceType mainTableDsType = mainTable.DsType;
                string mainTablejoinField = fieldNode.Name;
                string parentDataSourceJoinField = mainTable.Attributes["RelatedField"];
                NewDataSource parentDataSource = fieldNode.Info.DataSource;
                
                // The child key is built from the parent key, the field name, the table type and
                // the table name. Browsing the same field again therefore finds and reuses the
                // existing join instead of adding another.
                var childDataSourceKey = Constants.CreateChildDataSourceKey(Constants.CreateFieldKey(parentDataSource.Key, fieldNode.Info.Name), mainTableDsType, mainTableName);
                NewDataSource childDataSource = ServerQueryMv.GetDataSource(childDataSourceKey);
                if (childDataSource == null)
                {
                    // The field's own name is passed as the main-table join field, and the
                    // entity's RelatedField attribute as the parent join field.
                    childDataSource = ServerQueryMv.AddMainTable(parentDataSource, mainTableName, mainTableLabel, mainTableDsType, mainTablejoinField, parentDataSourceJoinField);
                }

                string childDataSourceKeyy = childDataSource.Key;
                AddMoreForDataSource(childDataSourceKeyy);
            }
            catch (Exception exc)
            {
                Atlas.ShowErrorMessage("Unexpected error when browsing mail table fields", exc);
            }
        }

        public void OnEditProperties(FieldNode fieldNode)
        {
            // Keeps at most one node flagged IsEditing, which is how Next and Back find their
            // position.
            ClearEditingFlags();
            fieldNode.IsEditing = true;

            FieldEditorsBuilder builder = new FieldEditorsBuilder(Atlas);
            // Edits in the properties editor add and remove fields on the query, while filters are
            // added to or removed from their own data source.
            FieldEditorCallbacks fieldEditorCallbacks = new FieldEditorCallbacks(
                field => ServerQueryMv.AddField(field),
                field => ServerQueryMv.RemoveField(field)
            );
            EditFieldEditorBuilder fieldEditorBuilder = new EditFieldEditorBuilder(builder.Atlas, FieldPropertiesEditor, fieldEditorCallbacks);
            FilterEditorCallbacks filterEditorCallbacks = new FilterEditorCallbacks(
                filter => filter.DataSource.AddFilter(filter),
                filter => filter.DataSource.RemoveFilter(filter)
            );
            // Splitting filters is turned off for formula queries.
            EditFilterEditorBuilder filterEditorBuilder = new EditFilterEditorBuilder(builder.Atlas, FieldPropertiesEditor, filterEditorCallbacks)
            {
                CanSplitFilters = !ServerQueryMv.IsFormula
            };

            CompositeFieldNode node = builder.BuildForWizardField(fieldNode.Info, fieldEditorBuilder, filterEditorBuilder);
            // Re-pointed to the dialog parameter's own methods on every edit.
            FieldPropertiesEditor.HideAction = FieldPropertiesDialogParameter.Hide;
            FieldPropertiesEditor.UnhideAction = FieldPropertiesDialogParameter.Unhide;
            FieldPropertiesEditor.SetActiveEditor(node, retainActiveTab: false);

            // When the dialog is already open, as when moving with Next or Back, only the active
            // editor changes.
            if (!FieldPropertiesDialogParameter.IsOpen)
            {
                Callback.ShowPopup(FieldPropertiesDialogParameter);
            }
        }

        public bool IsPrimaryMasterQuery { get; }

        private void ClearEditingFlags()
        {
            foreach (FieldNode selectedField in SelectedFields)
            {
                selectedField.IsEditing = false;
            }
        }

        private FieldNode CreateFieldNode(EntityField field, FieldVM fieldVmInfo)
        {
            return new FieldNode(field, this, fieldVmInfo);
        }

        /// <summary>
        /// Fields at indices 1 and 2 are selected and fields 0 to 2 are auto-report, so field 0 is
        /// an unselected auto-report field and HasAvailableAutoReportFields is true.
        /// </summary>
        private static FieldSelectorViewModel CreateSample()
        {
            // A null callback and a null query make the constructor skip all loading.
            FieldSelectorViewModel vm = new FieldSelectorViewModel(null, null, true, new IQueryProperties[0]);

            FieldVM.CreateSamples(out NewDataSource primaryDataSource, out List<FieldVM> allFields);
            vm.PrimaryDataSource = primaryDataSource;

            vm.Connection = ServiceBaseViewModel.CreateServiceSample(DataPlatform.Ax7, "localhost");
            
            vm.State = ApplicationState.CreateSample();

            IEnumerable<FieldNode> fields = allFields.Select(info =>
            {
                FieldNode fieldNode = new FieldNode(vm) { Name = info.Name };
                info.DataProperties.Aggregation = Aggregation.Sum;
                info.DataProperties.SortOrder = SortOrder.Ascending;
                info.StyleProperties.IsVisible = false;
                info.DataProperties.DateRounding = DataRoundingType.HourStart;
                fieldNode.LoadInfo(info);
                return fieldNode;
            });

            vm.AllFields.AddRange(fields);
            vm.AllFields[0].MainTable = new Entity();

            foreach (FieldNode field in vm.AllFields.Skip(1).Take(2))
            {
                field.IsSelected = true;
                vm.SelectedFields.Add(field);
            }

            foreach (FieldNode field in vm.AllFields.Take(3))
            {
                field.IsAutoReport = true;
                vm.AutoReportFields.Add(field);
            }

            vm.SnippetsLibrary = SnippetsLibrarySelectorViewModel.SampleNormal;
            return vm;
        }

        /// <summary>
        /// Matches a case-insensitive substring against the name or display label over AllFields.
        /// For example, filter "cust" matches a field named CustAccount, because "CUSTACCOUNT"
        /// contains "CUST". A blank or whitespace-only filter leaves the results empty.
        /// </summary>
        private void Search()
        {
            var collection = new FieldNode[0];

            if (!string.IsNullOrWhiteSpace(FilterText))
            {
                collection = AllFields.Where(node => node.Info.Name.ToUpper().Contains(FilterText.ToUpper()) || node.Info.DisplayLabel.ToUpper().Contains(FilterText.ToUpper())).ToArray();
            }

            SearchResult.Clear();
            SearchResult.AddRange(collection);
        }

        private void SetFilterText(string value)
        {
            Set(() => FilterText, ref _filterText, value);
        }

        private IEnumerable<TableInfo> BuildAddMoreFields(IList<NewDataSource> dataSources)
        {
            return AddMoreFieldsViewModel.BuildOutputFields(Atlas, Connection.Name, dataSources);
            
        }

        /// <summary>
        /// Called by the properties editor to open the add-fields dialog on the edited field's
        /// table.
        /// </summary>
        private void OnBrowseFieldTable(FieldVM fieldVm)
        {
            try
            {
                AddMoreForDataSource(fieldVm.DataSource.Key);
            }
            catch (Exception exc)
            {
                Atlas.ShowErrorMessage("Unexpected error when browsing table fields", exc);
            }
        }

        /// <summary>
        /// True while at least one auto-report node is unselected.
        /// </summary>
        public bool HasAvailableAutoReportFields => AutoReportFields.Any(item => !item.IsSelected);

        /// <summary>
        /// Counts only nodes that are not auto-report, so the two flags cover separate parts of
        /// AllFields. Example: if every auto-report field is selected but one other field is not,
        /// the first flag is false and this one is true.
        /// </summary>
        public bool HasAvailableFields => AllFields.Any(item => !item.IsAutoReport && !item.IsSelected);

        /// <summary>
        /// Example: with selected [A, B, C] and B editing, Next edits C. With C editing, or with no
        /// field editing, nothing happens.
        /// </summary>
        void IFieldPropertiesEditorNavigation.Next()
        {
            IList<FieldNode> selectedFields = SelectedFields;
            FieldNode editingField = SelectedFields.FirstOrDefault(f => f.IsEditing);
            if (editingField != null && selectedFields.Last() != editingField)
            {
                OnEditProperties(selectedFields[selectedFields.IndexOf(editingField) + 1]);
            }
        }

        /// <summary>
        /// Works on a copy of the list. With A editing, or with no field editing, nothing happens.
        /// </summary>
        void IFieldPropertiesEditorNavigation.Back()
        {
            List<FieldNode> selectedFields = SelectedFields.ToList();
            FieldNode editingField = selectedFields.FirstOrDefault(f => f.IsEditing);
            if (editingField != null && editingField != selectedFields.First())
            {
                OnEditProperties(selectedFields[selectedFields.IndexOf(editingField) - 1]);
            }
        }

        private CommonViewState _activeViewState;
        public CommonViewState ActiveViewState
        {
            get { return _activeViewState; }
            set { Set(() => ActiveViewState, ref _activeViewState, value); }
        }

        public RelayCommand BeginSearchCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Switches to search view before filling the results.
                        ActiveViewState = CommonViewState.Search;
                        Search();
                    }
                    catch (Exception exc)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when performing search", exc);
                    }
                });
            }
        }

        public RelayCommand CancelSearchCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        SetFilterText(string.Empty);
                        SearchResult.Clear();
                        ActiveViewState = CommonViewState.Normal;
                        // The view sets FocusSearchBoxCallback; when it is unset, the focus step
                        // is skipped.
                        FocusSearchBoxCallback?.Invoke();
                    }
                    catch (Exception exc)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when cancelling search", exc);
                    }
                });
            }
        }

        public Action FocusSearchBoxCallback { get; set; }

        public RelayCommand ShowQueryPropertiesCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // A new editor is built for every opening and carries the extra properties
                        // passed to the constructor.
                        QueryPropertiesEditorContainerViewModel viewModel = QueryPropertiesEditorContainerViewModel.CreateForQuery(Atlas, ServerQueryMv, AdditionalProperties);
                        Callback.ShowPopup(ShowDialogParameter.CreatePaneModal(viewModel).SetTitle("Query Properties"));
                    }
                    catch (Exception exc)
                    {
                        Atlas.ShowErrorMessage("Failed to show query properties", exc);
                    }
                });
            }
        }

        public RelayCommand RemoveAllCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Visits every node in AllFields; OnRemoveField skips the ones that are
                        // not selected.
                        foreach (FieldNode fieldNode in AllFields)
                        {
                            OnRemoveField(fieldNode);
                        }
                    }
                    catch (Exception exc)
                    {
                        Atlas.ShowErrorMessage("Unexpected error when removing all fields", exc);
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
                    OnAddFields(AutoReportFields);
                });
            }
        }

        public RelayCommand AddAllFieldsCommand
        {
            get
            {
                return new RelayCommand(() => OnAddFields(AllFields));
            }
        }

        public RelayCommand AddSearchFieldsCommand
        {
            get
            {
                // Adds whatever the last search produced, not a fresh match against the current
                // text.
                return new RelayCommand(() => OnAddFields(SearchResult));
            }
        }

        /// <summary>
        /// One try covers the whole loop, so the first failure stops the remaining adds. Earlier
        /// adds stay in place, and one message is shown.
        /// </summary>
        private void OnAddFields(IList<FieldNode> fields)
        {
            try
            {
                foreach (FieldNode fieldNode in fields)
                {
                    OnAddField(fieldNode);
                }
            }
            catch (Exception exc)
            {
                Atlas.ShowErrorMessage("Unexpected error when adding fields", exc);
            }
        }
    }
}
