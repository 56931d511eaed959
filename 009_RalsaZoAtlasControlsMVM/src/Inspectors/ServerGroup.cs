/*
 * Base view model for one server query in the inspector, with commands to switch its connection,
 * duplicate or delete it, and rename its primary data source label. Duplicating, deleting and
 * removing a data source are passed to the owning callback. Connection changes and joined child
 * tables are applied directly to the shared ServerQueryVM. It also answers the add-more-fields
 * wizard by turning a joined table into a child data source. Subclasses supply the add command and
 * react when fields are added or removed.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Wizards.AddMoreFields;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
    public abstract class ServerGroup : ViewModelBase, IAddMoreFieldsCallback
    {
        protected ServerGroup(ServerQueryVM serverQueryVm, IServerGroupCallback callback)
        {
            ServerQueryVm = serverQueryVm;
            Callback = callback;
        }

        protected IServerGroupCallback Callback { get; }

        public IAtlasController Atlas => Callback?.Atlas;

        public NewDataSource DataSource => ServerQueryVm.PrimaryDataSource;

        public ServerQueryVM ServerQueryVm { get; set; }

        protected string ConnectionName => ServerQueryVm.Connection == null ? string.Empty : ServerQueryVm.Connection.Name;

        public System.Collections.Generic.List<ServiceViewModel> Services => this.Atlas.Services;

        public RelayCommand<ServiceViewModel> ChangeServiceCommand
        {
            get
            {
                // Each read builds a new command, and the command runs only for a non-null
                // service.
                return new RelayCommand<ServiceViewModel>(service =>
                {
                    try
                    {
                        // Choosing the service already in use is skipped, so the query is not
                        // rebuilt against the same connection. Any failure during the change is
                        // shown in an error message and does not propagate to the binding.
                        if (!service.EqualsConnection(ConnectionName))
                        {
                            ServerQueryVm.ChangeConnection(Atlas, service);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Atlas.View.ShowErrorMessage($"Error when changing connection: {ex.Message}", new[] { ex });
                    }
                }, service => service != null);
            }
        }

        public RelayCommand DuplicateCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Callback.OnDuplicateQuery(ServerQueryVm);
                });
            }
        }

        public RelayCommand DeleteCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Callback.OnDeleteQuery(ServerQueryVm);
                });
            }
        }

        public ApplicationState State => Callback.Atlas.State;

        #region AddMoreFields

        /// <summary>
        /// Precondition: the parent data source named by the table's ParentDataSource key must
        /// already belong to this query. The relationship is registered with the query first and
        /// then attached under that parent, so it is known both to the query and in the parent's
        /// child tree.
        /// </summary>
        protected void AddChildTable(TableInfo table)
        {
            var keyRoot = table.ParentDataSource.Key;
            var root = ServerQueryVm.GetDataSource(keyRoot);
            var syncRelationship = table.Info;
            ServerQueryVm.AddDataSource(syncRelationship);
            root.ChildDataSources.Add(syncRelationship);
        }

        protected void OnDeleteDataSource(TableInfo table)
        {
            Callback.OnDeleteDataSource(ServerQueryVm, table.Info);
        }

        public RelayCommand RenameLabelCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Only switches the label into rename mode. The new text is applied by
                    // RenameDataSourceLabelCommand.
                    IsRenameDataSourceLabel = true;
                });
            }
        }

        private bool _isRenameDataSourceLabel;

        public bool IsRenameDataSourceLabel
        {
            get { return _isRenameDataSourceLabel; }
            set { Set(() => IsRenameDataSourceLabel, ref _isRenameDataSourceLabel, value); }
        }

        public RelayCommand<string> RenameDataSourceLabelCommand
        {
            get
            {
                return new RelayCommand<string>(label =>
                {
                    DataSource.Label = label;
                });
            }
        }

        /// <summary>
        /// The wizard navigates inside the callback's AddMoreNavigation rather than a navigation of
        /// its own.
        /// </summary>
        MVM.Common.Navigation IAddMoreFieldsCallback.RootNavigation => Callback.AddMoreNavigation;

        void IAddMoreFieldsCallback.OnJoinMainTable(TableInfo mainTable)
        {
            AddChildTable(mainTable);
        }

        void IAddMoreFieldsCallback.OnDeleteTable(TableInfo table)
        {
            OnDeleteDataSource(table);
        }
        #endregion

        public abstract RelayCommand AddMoreCommand { get; }

        public abstract void OnFieldRemoved(FieldInfo fieldInfo, TableInfo table);

        public abstract void OnFieldAdded(FieldInfo fieldInfo, TableInfo table);

        public abstract bool IsNumericOnly { get; }
    }
}
