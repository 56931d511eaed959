/*
 * Backs the data tab of a query inspector. DataInspectorViewModel loads a client query's master
 * queries and exposes their connections, whose server queries are DataServerGroup objects. Each
 * DataServerGroup mirrors one server query's SelectedFields as FieldNode items and rebuilds them
 * whenever that collection changes. User actions flow upward: field nodes call their group through
 * IFieldNodeCallback, and the group calls the inspector view model through
 * IDataServerGroupCallback. The inspector view model then adds or removes output fields on the
 * client query. Removing a field first checks joins and calculated fields and may hand the removal
 * to a confirmation popup.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Wizards.AddMoreFields;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using FieldNode = RalsaZo.Atlas.Controls.MVM.Wizards.Common.FieldNode;
using IFieldNodeCallback = RalsaZo.Atlas.Controls.MVM.Wizards.Common.IFieldNodeCallback;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.DataField;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
    /// <summary>
    /// Data tab view model; it implements IDataServerGroupCallback so that server groups send add,
    /// remove and edit requests back here.
    /// </summary>
    public class DataInspectorViewModel : InspectorEditFieldsViewModelBase, IInspectorTabValidation, IDataServerGroupCallback, IInspectorTabItem
    {
        #region Fields

        public ObservableCollection<MasterQueryVM> MasterQueryVms { get; } = new ObservableCollection<MasterQueryVM>();

        /// <summary>
        /// Lazily built list of edit fields taken from all server groups; null means it must be
        /// rebuilt, and LoadQuery sets it back to null so a newly loaded query's fields are
        /// collected again.
        /// </summary>
        private List<IEditField> _editFields;

        private PopupViewModel _removeFieldPopup = new PopupViewModel();


        #endregion
        public DataInspectorViewModel(IAtlasController atlas, InspectorViewModel inspector) : base(atlas, inspector, InspectorTab.Data)
        {
            Inspector = inspector;
            Validation = new InspectorValidation(InnerValidate);
            AddRemoveFieldOperations = new Wizards.FieldPropertiesEditor.DataField.FieldEditorCallbacks(OnAddFieldFromProperties, OnRemoveFieldFromProperties);
        }

        #region Properties

        public string Title => AtlasLabel.Instance.Data;

        #endregion

        public InspectorValidation Validation { get; }



        /// <summary>
        /// Returns the issues reported by CheckDataIssues; any exception thrown by the check is
        /// reported as an issue carrying its message.
        /// </summary>
        private List<string> InnerValidate()
        {
            try
            {
                return ClientQueryVMValidation.CheckDataIssues(ClientQueryVm, Atlas);
            }
            catch (Exception ex)
            {
                return new List<string> { ex.Message };
            }
        }


        private ClientQueryVM ClientQueryVm => Inspector.ClientQueryVm;

        public InspectorViewModel Inspector { get; set; }

        /// <summary>
        /// Exposes only the first master query's connections; with none loaded it returns a fresh
        /// empty collection on each read.
        /// </summary>
        public ObservableCollection<ConnectionGroup> Connections
        {
            get
            {
                if (MasterQueryVms.Count.Equals(0))
                {
                    return new ObservableCollection<ConnectionGroup>();
                }
                return MasterQueryVms[0].Connections;
            }
        }

        /// <summary>
        /// Flattens every master query's connections into their server queries and casts each one
        /// to DataServerGroup; Cast throws InvalidCastException if any item is not of that type.
        /// </summary>
        IEnumerable<DataServerGroup> GetServerGroups()
        {
            return MasterQueryVms.SelectMany(m => m.Connections).SelectMany(con => con.ServerQueries).Cast<DataServerGroup>();
        }

        /// <summary>
        /// Rebuilds the tab from queryVm: it clears the list and the edit-field cache, then wires
        /// each master query to this inspector and loads it. The flag is true only for the master
        /// query whose Id equals the first one's; for master queries A, B and C, only A is loaded
        /// as primary. A null queryVm leaves the tab empty.
        /// </summary>
        public void LoadQuery(ClientQueryVM queryVm)
        {
            MasterQueryVms.Clear();
            _editFields = null;
            if (queryVm != null)
            {
                foreach (var masterQueryVm in queryVm.MasterQueryVms)
                {
                    masterQueryVm.Inspector = Inspector;
                    masterQueryVm.Atlas = Atlas;
                    masterQueryVm.DeleteCommandAction = DeleteCommand;
                    masterQueryVm.LoadQuery(this, queryVm.MasterQueryVms[0].Id.Equals(masterQueryVm.Id));
                    MasterQueryVms.Add(masterQueryVm);
                }
            }
        }

        /// <summary>
        /// Looks up the id in the client query's own collection, not in the local list, then
        /// reloads the whole inspector from the client query; an unknown id changes nothing.
        /// </summary>
        private void DeleteCommand(Guid idMasterQuery)
        {
            MasterQueryVM masQueryToDelete = ClientQueryVm.MasterQueryVms.FirstOrDefault(m => m.Id.Equals(idMasterQuery));
            if (masQueryToDelete != null)
            {
                ClientQueryVm.MasterQueryVms.Remove(masQueryToDelete);
                Inspector.LoadQueryViewModel(ClientQueryVm);
            }
        }

        /// <summary>
        /// Finds the first server group holding a node that matches fieldVm and opens its
        /// add-fields dialog at the field's data source key; if no group matches, nothing happens.
        /// </summary>
        public void OnBrowseFieldTable(FieldVM fieldVm)
        {
            try
            {
                DataServerGroup server = GetServerGroups().FirstOrDefault(serverItem => serverItem.Fields.Any(item => item.Info.IsEqual(fieldVm)));
                if (server != null)
                {
                    server.ShowAddFields(fieldVm.DataSource.Key);
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to browse field's table", ex);
            }
        }

        private void AddOutputField(IOutputField field)
        {
            ClientQueryVm.AddOutputField(field, null);
        }

        /// <summary>
        /// Returns true when the field was removed at once and false when removal waits on the
        /// popup. Callers run OnOutputFieldRemoved only on true, because the popup's confirm action
        /// runs it itself.
        /// </summary>
        private bool RemoveOutputField(IOutputField outputField, bool checkUsage)
        {
            //check for related joins. When removeing a field that's is being used
            //by an server/entity join you are prompted if you want to keep the field
            //or remove the join depending on the user's decision
            if (checkUsage)
            {
                bool showPop = false;
                string endUser = string.Empty;

                List<NewFieldJoin> listRel = new List<NewFieldJoin>();
                // Joins are checked only for FieldVM instances; other output fields go straight to
                // the calculated-field check.
                var f = outputField as FieldVM;
                if (f != null)
                {
                    // Only non-null relations that report themselves valid are searched for joins
                    // that use the field.
                    foreach (var joins in ClientQueryVm.ServerQueryVms.Select(q => q.Relation).Where(relation => relation != null && relation.IsValidRelation))
                    {
                        listRel.AddRange(joins.GetJoinsUsingField(f));
                    }
                }

                // Takes the first calculated field that lists this field among its inputs.
                var cf = ClientQueryVm.OutputFields.OfType<CalculatedField>().FirstOrDefault(c => c.Fields.Contains(outputField));

                // Joins take precedence: when both joins and a calculated field use the field, the
                // message names only the join partners.
                if (listRel.Any())
                {
                    showPop = true;
                    // For each join it names the other side. If the field is the source, the
                    // target's label is shown; otherwise the source's label is shown. Two joins
                    // give a comma-separated pair of labels.
                    endUser = string.Join(", ", listRel.Select(rel => rel.SourceField.FieldVm.IsEqual(f) ? rel.TargetFieldVm.DisplayLabel : rel.SourceField.FieldVm.DisplayLabel));
                }
                else if (cf != null)
                {
                    showPop = true;
                    endUser = cf.DisplayLabel;
                }

                //show the popup
                if (showPop)
                {
                    // Confirm removes the field, closes the popup and notifies the inspector;
                    // cancel only closes the popup and leaves the query unchanged.
                    var removePopUp = new RemoveFieldPopup(outputField, endUser,
                        () =>
                        {
                            ClientQueryVm.RemoveOutputField(outputField);
                            RemoveFieldPopup.IsOpen = false;
                            OnOutputFieldRemoved();
                        }, () =>
                        {
                            RemoveFieldPopup.IsOpen = false;
                        });
                    RemoveFieldPopup.Content = removePopUp;
                    RemoveFieldPopup.IsOpen = true;

                    return false;
                }
                ClientQueryVm.RemoveOutputField(outputField);
                return true;
            }
            ClientQueryVm.RemoveOutputField(outputField);
            return true;
        }

        /// <summary>
        /// Switches to the data tab before telling the inspector that an edit field was removed.
        /// </summary>
        private void OnOutputFieldRemoved()
        {
            Inspector.ActivateTab(InspectorTab.Data);
            Inspector.OnEditFieldRemoved(InspectorTab.Data);
        }

        public PopupViewModel RemoveFieldPopup
        {
            get { return _removeFieldPopup; }
            set
            {
                Set(() => RemoveFieldPopup, ref _removeFieldPopup, value);
            }
        }


        protected override List<IEditField> GetEditFields()
        {
            // Cached after the first call, so fields added later are not included until LoadQuery
            // clears the cache.
            return _editFields ?? (_editFields = GetServerGroups().SelectMany(s => s.Fields).Cast<IEditField>().ToList());
        }

        /// <summary>
        /// Cleans up each server group of every master query's connections, which detaches its
        /// SelectedFields handler.
        /// </summary>
        public override void Cleanup()
        {
            foreach (var serverGroup in MasterQueryVms.SelectMany(m => m.Connections).SelectMany(con => con.ServerQueries))
            {
                serverGroup.Cleanup();
            }
        }

        public IEditFieldNodeOperations AddRemoveFieldOperations { get; }

        /// <summary>
        /// Adds the field, then looks for the node built for it so its property editor can open. A
        /// node exists only once the owning group has rebuilt its Fields from SelectedFields; if
        /// none matches, no editor opens.
        /// </summary>
        private void OnAddFieldFromProperties(FieldVM fieldVm)
        {
            try
            {
                AddOutputField(fieldVm);
                Inspector.ActivateTab(InspectorTab.Data);
                var toEdit = GetServerGroups().SelectMany(server => server.Fields).FirstOrDefault(node => node.Field.Equals(fieldVm));
                if (toEdit != null)
                {
                    EditField(toEdit);
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to add field", ex);
            }
        }

        private void OnRemoveFieldFromProperties(FieldVM fieldVm)
        {
            try
            {
                // Calls OnOutputFieldRemoved only when the removal happened immediately; a pending
                // popup calls it on confirm.
                if (RemoveOutputField(fieldVm, true))
                {
                    OnOutputFieldRemoved();
                }
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to remove field", ex);
            }
        }

        void IDataServerGroupCallback.OnEditField(IEditField fieldNode)
        {
            EditField(fieldNode);
        }

        void IDataServerGroupCallback.AddFieldFromAddMore(IOutputField field)
        {
            AddOutputField(field);
        }

        bool IDataServerGroupCallback.RemoveField(IOutputField outputField, bool checkUsage)
        {
            return RemoveOutputField(outputField, checkUsage);
        }

        public bool IsVisible => true;
    }

    /// <summary>
    /// Represents one server query in the data tab. It turns the query's selected fields into
    /// FieldNode items and forwards node actions and add-fields dialog events to the
    /// IDataServerGroupCallback.
    /// </summary>
    public class DataServerGroup : ServerGroup, IFieldNodeCallback
    {
        #region Fields

        private FieldNode _selectedField;

        #endregion

        private Guid MasterQueryVmId { get; }

        public ObservableCollection<FieldNode> Fields { get; } = new ObservableCollection<FieldNode>();

        public bool IsPrimaryMasterQuery { get; }

        public DataServerGroup(ServerQueryVM serverQueryVm, IDataServerGroupCallback dataCallback, IServerGroupCallback callback, Guid masterQueryVmId, bool isPrimaryMasterQuery) : base(serverQueryVm, callback)
        {
            DataCallback = dataCallback;
            MasterQueryVmId = masterQueryVmId;
            IsPrimaryMasterQuery = isPrimaryMasterQuery;
            // The weak event manager keeps the source collection from holding this group alive;
            // Cleanup removes the handler, and BuildFields fills the initial node list.
            System.Collections.Specialized.CollectionChangedEventManager.AddHandler(ServerQueryVm.SelectedFields, OnQueryFieldsChanged);
            BuildFields();
        }

        public FieldNode SelectedField
        {
            get => _selectedField;
            set => Set(() => SelectedField, ref _selectedField, value);
        }

        private IDataServerGroupCallback DataCallback { get; set; }

        /// <summary>
        /// A new command is created on every read. CanExecute is true only when a primary data
        /// source exists and is not missing; a null query or data source gives false, because null
        /// == false is false.
        /// </summary>
        private RelayCommand AddMoreFieldsCommand => new RelayCommand(() =>
        {
            try
            {
                NewDataSource primaryDataSource = ServerQueryVm.PrimaryDataSource;
                ShowAddFields(primaryDataSource.Key);
            }
            catch (Exception ex)
            {
                Atlas.ShowErrorMessage("Failed to add more fields", ex);
            }
        }, () => ServerQueryVm?.PrimaryDataSource?.IsMissing == false);

        /// <summary>
        /// Does nothing while Callback is null. The result follows SelectedFields order: existing
        /// nodes are reused, new ones are created, and nodes whose field is no longer selected drop
        /// out.
        /// </summary>
        private void BuildFields()
        {
            if (Callback != null)
            {
                List<FieldNode> newFields = new List<FieldNode>();
                foreach (FieldVM output in ServerQueryVm.SelectedFields)
                {
                    // Reuses the existing node for this output so that its state carries over the
                    // rebuild.
                    FieldNode node = Fields.FirstOrDefault(node2 => node2.Info == output);
                    if (node == null)
                    {
                        EntityField field = null;
                        // Missing fields, or fields whose entity is not found for this connection,
                        // get a node with a null entity field.
                        if (!output.IsMissing)
                        {
                            Entity entity = Atlas.EntityByName(ConnectionName, output.DataSource.Name);
                            if (entity != null)
                            {
                                field = entity.Fields[output.Name];
                            }
                        }
                        node = new FieldNode(field, this, output) { IsSelected = true };
                    }
                    newFields.Add(node);
                }
                // Replaces the whole list in one pass rather than applying the individual
                // collection change.
                Fields.Clear();
                Fields.AddRange(newFields);
            }
        }

        private void OnQueryFieldsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            BuildFields();
        }

        public override void Cleanup()
        {
            base.Cleanup();
            System.Collections.Specialized.CollectionChangedEventManager.RemoveHandler(ServerQueryVm.SelectedFields, OnQueryFieldsChanged);
        }

        /// <summary>
        /// Runs only while the client is logged on. It builds the table list for this connection
        /// and opens the dialog at tableKey. It resets the navigation stack so that this dialog is
        /// its only and active entry, then shows the popup.
        /// </summary>
        public void ShowAddFields(string tableKey)
        {
            if (Atlas.Client.IsLoggedOn())
            {
                List<TableInfo> outputFields = AddMoreFieldsViewModel.BuildOutputFields(Atlas, ServerQueryVm.ConnectionName, ServerQueryVm.DataSources).ToList();

                var addMoreFieldsVm = new AddMoreFieldsViewModel(Atlas.GetService(ServerQueryVm.ConnectionName), this, outputFields);
                addMoreFieldsVm.NavigateTo(tableKey);
                Callback.AddMoreNavigation.Clear();
                Callback.AddMoreNavigation.Push(addMoreFieldsVm);
                Callback.AddMoreNavigation.Active = addMoreFieldsVm;
                Callback.ShowPopup(AddMoreFieldsViewModel.GetDialogParameter(Callback.AddMoreNavigation).SetTitle("Add Fields"));
            }
        }

        private void RemoveField(FieldNode field, bool checkUsage)
        {
            DataCallback.RemoveField(field.Info, checkUsage);
        }

        void IFieldNodeCallback.OnAddField(FieldNode fieldNode)
        {
        }

        /// <summary>
        /// Selects the node first, then removes it with the usage check, which may show the
        /// confirmation popup.
        /// </summary>
        void IFieldNodeCallback.OnRemoveField(FieldNode fieldNode)
        {
            fieldNode.IsSelected = true;
            RemoveField(fieldNode, true);
        }

        void IFieldNodeCallback.OnBrowseMainTable(FieldNode fieldNode)
        {
        }

        void IFieldNodeCallback.OnEditProperties(FieldNode fieldNode)
        {
            DataCallback.OnEditField(fieldNode);
        }

        public override RelayCommand AddMoreCommand => AddMoreFieldsCommand;

        /// <summary>
        /// Called by the add-fields dialog when a field is unchecked. First throws
        /// InvalidOperationException if no node matches the table key and field name. Removal skips
        /// the usage check, so no popup appears.
        /// </summary>
        public override void OnFieldRemoved(FieldInfo fieldInfo, TableInfo table)
        {
            string dsKey = table.Key;
            string fieldName = fieldInfo.Name;
            FieldNode fieldToRemove = Fields.First(node => node.Info.IsEqual(dsKey, fieldName));
            RemoveField(fieldToRemove, false);
        }

        /// <summary>
        /// Builds a FieldVM on the data source for the table key, tags it with this group's master
        /// query id and hands it up for adding.
        /// </summary>
        public override void OnFieldAdded(FieldInfo fieldInfo, TableInfo table)
        {
            string tableKey = table.Key;
            var outputField = new FieldVM(ServerQueryVm.GetDataSource(tableKey), fieldInfo.EntityField);
            outputField.MasterQueryVmId = MasterQueryVmId;
            DataCallback.AddFieldFromAddMore(outputField);
        }

        /// <summary>
        /// True only for Balance queries.
        /// </summary>
        public override bool IsNumericOnly => ServerQueryVm.Type == QueryPresentationType.Balance;
    }
}
