/*
 * MasterQueryVM is the view model for one master query inside a ClientQueryVM. Its constructor
 * registers it in the client query's MasterQueryVms, which decides whether it is primary and
 * whether it starts expanded. LoadQuery rebuilds the display state from ServerQueryVms and
 * OutputFields. It wraps each server query in a DataServerGroup, groups those by connection name
 * into Connections, and makes a CalculationNode for each calculated output field. Adding or
 * editing a calculated column opens a virtual column pane through the Inspector's popup. Its
 * completion callback then updates the client query's output fields and CalculatedFields. Atlas
 * and Inspector must be set before any command or popup runs.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.Inspectors;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;
using RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

// ReSharper disable once CheckNamespace
namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    /// <summary>
    /// The master query represents the main root of a query definition.  All non-query definition releated objects are contained within the
    /// master query.
    /// </summary>
    public class MasterQueryVM : ViewModelBase, ICalculationNodeCallback
    {
        private CalculationNode _selectedCalculation;
        /// <summary>
        /// The owner assigns this delegate. DeleteCommand invokes it with this query's Id, and any
        /// exception it throws is shown as an error.
        /// </summary>
        public Action<Guid> DeleteCommandAction;

        /// <summary>
        /// The Factory method
        /// </summary>
        /// <param name="clientQueryVm">Create a submaster query within an existing client query</param>
        /// <param name="serverQueryVm">The sub master query will initially contain a server query</param>
        /// <returns></returns>
        public static MasterQueryVM Create(ClientQueryVM clientQueryVm, ServerQueryVM serverQueryVm = null)
        {
            // This only forwards to the protected constructor, which also adds the new object to
            // clientQueryVm.MasterQueryVms.
            return new MasterQueryVM(clientQueryVm, serverQueryVm);
        }

        /// <summary>
        /// Unisqure id that is hidden from the users.  Generated at object construction.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>
        /// List of servers queries within the submaster query. Added to via constructor.
        /// </summary>
        public ObservableCollection<ServerQueryVM> ServerQueryVms { get; } = new ObservableCollection<ServerQueryVM>();

        /// <summary>
        /// List of connections to underlying systems contained within the submaster query. Added to in the load query method
        /// </summary>
        public ObservableCollection<ConnectionGroup> Connections { get; } = new ObservableCollection<ConnectionGroup>();

        /// <summary>
        /// List of output fields, e.g. the fields that are visible in the preview of the data.  Fields can come from
        /// virtual columns (calculations, but also merge columns) or from servers.
        /// </summary>
        public ObservableCollection2<IOutputField> OutputFields { get; } = new ObservableCollection2<IOutputField>();

        /// <summary>
        /// Display only calculated fields.  These values are also reflected in the main output field collection
        /// </summary>
        public ObservableCollection<CalculationNode> CalculatedFields { get; } = new ObservableCollection<CalculationNode>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="clientQueryVm">The parent client query</param>
        /// <param name="serverQueryVm">The initial server query</param>
        protected MasterQueryVM(ClientQueryVM clientQueryVm, ServerQueryVM serverQueryVm = null)
        {
            ClientQueryVm = clientQueryVm;
            if (serverQueryVm != null)
                ServerQueryVms.Add(serverQueryVm);

            // The query must join the list before the next two lines run. Both the index-0 check
            // and MasterQueryIndexGet look this query up in MasterQueryVms.
            ClientQueryVm.MasterQueryVms.Add(this);
            // The first master query added to a client query becomes primary, because it sits at
            // index 0 once added.
            IsPrimaryMasterQuery = ClientQueryVm.MasterQueryVms[0].Id.Equals(Id);
            // The saved ExpansionState entry is used at this query's index when the array is long
            // enough. Otherwise only the primary query starts expanded. For example, with
            // ExpansionState of length 1, the second master query (index 1) falls back to
            // IsPrimaryMasterQuery, which is false, so it starts collapsed.
            IsExpanded = ((ClientQueryVm.ExpansionState != null) && (ClientQueryVm.ExpansionState.Length > ClientQueryVm.MasterQueryIndexGet(Id)) ? ClientQueryVm.ExpansionState[ClientQueryVm.MasterQueryIndexGet(Id)] : IsPrimaryMasterQuery);
        }

        /// <summary>
        /// Is the master query the primary start point.  This value cannot be changed, and is phased out
        /// at a later stage in the query build process.
        /// </summary>
        public bool IsPrimaryMasterQuery { get; }

        private ClientQueryVM ClientQueryVm { get; }

        /// <summary>
        /// This is Guid.Empty until MasterQuery is assigned.
        /// </summary>
        public Guid MasterQueryId => MasterQuery?.Id ?? Guid.Empty;

        public IMasterQuery MasterQuery { get; set; }

        /// <summary>
        /// A simplified method to expose the main icon representing the EDP type.  This will display the correct icon based
        /// upon the EDP of the first sub-query contained in the master query. All EDPs should be the same within a master query.
        /// </summary>
        public DataPlatformTypeIcon DataPlatformIcon => Connections.Count.Equals(0) ? DataPlatformTypeIcon.Ax : Connections[0].Service.DataPlatformIcon;

        /// <summary>
        /// The service label to display at the top of the master query container.  This will take the service label from the 
        /// first connection in the master query. This value is changed when the query is loaded from the database.
        /// </summary>
        public string ServiceName => Connections.Count.Equals(0) ? string.Empty : Connections[0].Service.Name;

        /// <summary>
        /// Reference to the query builder inspector.  Displays properties based upon the node selection in the query definition.
        /// </summary>
        public InspectorViewModel Inspector { get; set; }

        /// <summary>
        /// Reference to the atlas controller.  We will use this to make necessary server request to validate, save, get definitions, etx.
        /// </summary>
        public IAtlasController Atlas { get; set; }

        /// <summary>
        /// The selected calculation in this master query
        /// </summary>
        public CalculationNode SelectedCalculation
        {
            get => _selectedCalculation;
            // Set raises PropertyChanged only when the value actually changes.
            set => Set(() => SelectedCalculation, ref _selectedCalculation, value);
        }

        /// <summary>
        /// Calls made through ICalculationNodeCallback land here. The field is removed from this
        /// query's display list and from the client query's output fields.
        /// </summary>
        void ICalculationNodeCallback.RemoveField(CalculationNode calculationNode)
        {
            CalculatedFields.Remove(calculationNode);
            ClientQueryVm.RemoveOutputField(calculationNode.Info);
        }

        private IEnumerable<DataServerGroup> GetServerGroups()
        {
            return Connections.SelectMany(con => con.ServerQueries).Cast<DataServerGroup>();
        }

        #region Commands

        /// <summary>
        /// Each read of this property builds a new RelayCommand, and it can always execute.
        /// </summary>
        public RelayCommand CalcCommand => new RelayCommand(() =>
        {
            try
            {
                AddCalculationField();
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Unexpected error when adding a new calculation column", ex);
            }
        }, () => true);

        /// <summary>
        /// CanExecute follows CanDeleteMasterQuery, so the primary query and a lone query cannot
        /// run it.
        /// </summary>
        public RelayCommand DeleteCommand => new RelayCommand(() =>
        {
            try
            {
                DeleteCommandAction.Invoke(Id);
            }
            catch (Exception ex)
            {
                Atlas.View.ShowErrorMessage("Unexpected error when removing master query", ex);
            }
        }, () => CanDeleteMasterQuery);

        /// <summary>
        /// The ID joins the control type, the first connection's service label with spaces turned
        /// into underscores, and the function. For example, a service label "Sales Data" gives
        /// "ButtonSales_DataDeleteIcon". With no connections the null joins as empty text and gives
        /// "ButtonDeleteIcon".
        /// </summary>
        private string AutomationId(string controlType, string function = null) => controlType + (!Connections.Count.Equals(0) ? Connections[0].Service.Label.Replace(' ', '_') : null) + function;
        public string AutomationIdExpander => AutomationId("Expander");
        public string AutomationIdAddMergeDataIcon => AutomationId("Button", "AddMergeDataIcon");
        public string AutomationIdAddCalculatedFieldIcon => AutomationId("Button", "AddCalculatedFieldIcon");
        public string AutomationIdDeleteIcon => AutomationId("Button", "DeleteIcon");
        #endregion

        #region Calculation Methods
        /// <summary>
        /// Creating a new calculation field. This will create a new calculation field that must have a unique name, and a valid (not necessarily correct) compiled value.
        /// </summary>
        protected void AddCalculationField()
        {
            //Set a new calculation name field value that is unique.
            string fieldName;
            // The loop takes the first CalculationN not already used as a name among this query's
            // CalculatedFields. If Calculation1 and Calculation3 exist, it stops at Calculation2.
            var i = 1;
            do
            {
                // ReSharper disable once UseStringInterpolation
                fieldName = $"Calculation{(i++)}";
            }
            while (CalculatedFields.Any(f => f.Info.Name.Equals(fieldName)));

            //Set a new calculation custom label field that is unique
            string customLabel;
            // The label counter runs separately from the name counter and checks CustomLabel only.
            // The name and label numbers can therefore differ.
            i = 1;
            do
            {
                // ReSharper disable once UseStringInterpolation
                customLabel = $"Calculation {(i++)}";
            }
            while (CalculatedFields.Any(f => f.Info.CustomLabel.Equals(customLabel)));

            //Create a new calculation field
            var field = new CalculatedField
            {
                Name = fieldName,
                MasterQueryVmId = Id
            };
            // The field records this query's position within the client query alongside its Id.
            field.MasterQueryIndex = ClientQueryVm.MasterQueryIndexGet(field.MasterQueryVmId);
            // This sets CustomLabel and resolves CustomDisplayLabel through
            // Atlas.ResolveColumnLabel, using the first connection's service name.
            NewQueryHelper.SetCustomLabel(field, customLabel, CalculatedFieldLabelConnectionName, Atlas.ResolveColumnLabel);

            //Display the appropriate pane to create the calculation
            var dialogParameters = ShowDialogParameter.CreateWidePaneModal(null);
            // The pane fills dialogParameters. The lambda runs only when the pane completes the
            // new column, so nothing is added to either collection before then.
            new VirtualColumnAdapterFactory(Atlas).VirtualColumn(ShowPopup).NewVirtualColumn(ClientQueryVm, field, dialogParameters, (CalculatedField a) =>
            {
                //Final stage, add the new calculation to the query (which in-turn will add it to the client query via the new output field collection)
                try
                {
                    // The owning Id is set again after the pane completes, before the field is
                    // registered.
                    field.MasterQueryVmId = Id;
                    // The field is registered as a client query output field first. The
                    // CalculationNode made afterwards is only the display entry in
                    // CalculatedFields.
                    ClientQueryVm.AddOutputField(field, this);
                    var cn = new CalculationNode(this, field, CalculatedFieldLabelConnectionName)
                    {
                        IsSelected = true
                    };
                    CalculatedFields.Add(cn);
                }
                catch (Exception ex)
                {
                    Atlas.ShowErrorMessage("Failed to create new column", ex);
                }
            });

            //After completion of the pass the pane to the inspector and display it
            ShowPopup(dialogParameters);
        }

        private void ShowPopup(ShowDialogParameter showDialogParameter)
        {
            // Every popup goes through the Inspector, so Inspector must be assigned before any
            // calculation is added or edited.
            Inspector.ShowPopup(showDialogParameter);
        }
        #endregion

        /// <summary>
        /// Load the query from the definition received from the server.
        /// </summary>
        /// <param name="dataCallback"></param>
        public void LoadQuery(IDataServerGroupCallback dataCallback, bool IsPrimaryMasterQuery)
        {
            //Start fresh
            foreach (var dataServerGroup in Connections.SelectMany(connection => connection.ServerQueries)) 
            {
                // Each existing DataServerGroup gets Cleanup before the collections are cleared
                // and rebuilt from scratch.
                dataServerGroup.Cleanup();
            }
            CalculatedFields.Clear();
            Connections.Clear();

            //Server queries
            var dataServerGroups = new List<DataServerGroup>();
            for (int i = 0; i < ServerQueryVms.Count; i++)
            {
                // One group is made per server query, in list order. The IsPrimaryMasterQuery
                // passed here is the method parameter, which hides the property of the same name.
                var dataServerGroup = new DataServerGroup(ServerQueryVms[i], dataCallback, Inspector, Id, IsPrimaryMasterQuery);
                dataServerGroups.Add(dataServerGroup);
            }

            //Connections
            foreach (var group in dataServerGroups.GroupBy(c => c.ServerQueryVm.Connection.Name))
            {
                // GroupBy keeps the order in which each connection name first appears.
                // Connections[0] is therefore the connection of the first server query, and it
                // drives ServiceName, the icon and the automation IDs. The group's Service comes
                // from its first member.
                var connectionGroup = new ConnectionGroup(group.First().ServerQueryVm.Connection.Service);
                connectionGroup.ServerQueries.AddRange(group);
                Connections.Add(connectionGroup);
            }

            //Calculation fields
            foreach (var column in OutputFields.OfType<CalculatedField>().Select(column => column))
            {
                // Every calculated field already in OutputFields gets a selected node.
                // OutputFields itself is left unchanged.
                CalculatedFields.Add(new CalculationNode(this, column, CalculatedFieldLabelConnectionName)
                {
                    IsSelected = true
                });
            }
        }

        /// <summary>
        /// The primary master query can never be deleted, and there must be at least two master
        /// queries.
        /// </summary>
        public bool CanDeleteMasterQuery => ClientQueryVm.MasterQueryVms.Count > 1 && !IsPrimaryMasterQuery;

        private string CalculatedFieldLabelConnectionName => ServiceName;

        #region Visibility
        

        public bool MultipleMasterQueries => ClientQueryVm.MasterQueryVms.Count > 1;
        /// <summary>
        /// This is a plain property that raises no notification. ExpanderCommand raises the
        /// dependent visibility properties itself.
        /// </summary>
        public bool IsExpanded { get; set; }

        public Visibility MasterQueryDetailsVisibility => !IsExpanded ? Visibility.Collapsed : Visibility.Visible;
        /// <summary>
        /// Both expander icons stay hidden while there is only one master query. Icon 0 shows when
        /// expanded, and icon 1 shows when collapsed.
        /// </summary>
        public Visibility Expander0IconVisibility => !MultipleMasterQueries || !IsExpanded ? Visibility.Collapsed : Visibility.Visible;
        public Visibility Expander1IconVisibility => !MultipleMasterQueries || IsExpanded ? Visibility.Collapsed : Visibility.Visible;

        public RelayCommand ExpanderCommand => new RelayCommand(() =>
        {
            IsExpanded = !IsExpanded;
            RaisePropertyChanged(nameof(Expander0IconVisibility));
            RaisePropertyChanged(nameof(Expander1IconVisibility));
            RaisePropertyChanged(nameof(MasterQueryDetailsVisibility));
        }, () => true);

        public Visibility DeleteCommandVisible => !CanDeleteMasterQuery ? Visibility.Collapsed : Visibility.Visible;
        #endregion

        #region Calcuation callbacks

        /// <summary>
        /// This body is the same as the explicit interface member above, which handles calls made
        /// through ICalculationNodeCallback.
        /// </summary>
        public void RemoveField(CalculationNode calculationNode)
        {
            CalculatedFields.Remove(calculationNode);
            ClientQueryVm.RemoveOutputField(calculationNode.Info);
        }

        public void OnEditCalculatedField(CalculationNode calculationNode)
        {
            var dialogParameters = ShowDialogParameter.CreateWidePaneModal(null);
            // The pane edits the existing field. The callback only recomputes CustomDisplayLabel
            // from the field's current CustomLabel and leaves the collections untouched.
            new VirtualColumnAdapterFactory(Atlas).VirtualColumn(ShowPopup).EditVirtualColumn(ClientQueryVm, calculationNode.Info, dialogParameters, (CalculatedField a) =>
            {
                try
                {
                    NewQueryHelper.SetCustomLabel(calculationNode.Info, calculationNode.Info.CustomLabel, CalculatedFieldLabelConnectionName, Atlas.ResolveColumnLabel);
                }
                catch (Exception ex)
                {
                    Atlas.ShowErrorMessage("Failed to edit column", ex);
                }
            });
            ShowPopup(dialogParameters);
        }

        /// <summary>
        /// Enumerate all linkable fields within this master query.
        /// </summary>
        public IEnumerable<LinkField> LinkFields => ServerQueryVms.SelectMany<ServerQueryVM, FieldVM, LinkField>(source => source.SelectedFields, (source, field) => new LinkField(source, field, query => ServerQueryVms.IndexOf(query)));
        #endregion
    }
}
