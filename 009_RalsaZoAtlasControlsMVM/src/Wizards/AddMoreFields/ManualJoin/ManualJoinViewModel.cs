/*
 * Drives the manual-join screen. The constructor wraps and sorts the source table's fields,
 * Initialize then fetches every entity for the connection on a worker thread, and picking a
 * TargetTable loads that entity's fields on demand. All lists are ordered by one shared comparer
 * through their default collection views. A listener on the application state refreshes those
 * views whenever any state property changes. JoinCommand checks the selections in order and hands
 * them to the callback, and IsError, once set by a failed load, stops further loads and disables
 * the join.
 */
namespace RalsaZo.Atlas.Controls.MVM.Wizards.AddMoreFields.ManualJoin
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Data;

    using RalsaZo.Atlas.Common.Extensions;
    using RalsaZo.Atlas.Common.Metadata;
    using RalsaZo.Atlas.CommonClient.WPF;
    using RalsaZo.Atlas.Controls.MVM.Common;

    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using Telerik.Windows.Controls.Diagrams;


    public class ManualJoinViewModel
        : ViewModelBase
        , IHelpSource
    {
        private bool _isBusy;
        public bool IsBusy { get => _isBusy; set => Set(() => IsBusy, ref _isBusy, value); }

        /// <summary>
        /// Null when the constructor's guard fails, as in Sample; in that case no list ever
        /// receives a sort.
        /// </summary>
        private NameLabelComparer Comparer
        {
            get;
            set;
        }

        /// <summary>
        /// Set in Initialize's finally block, so it becomes true even when fetching the entity list
        /// failed.
        /// </summary>
        private bool _isEntityListLoaded;

        private readonly ObservableCollection<EntityNode> _entities = new ObservableCollection<EntityNode>();

        private EntityNode _targetTable;

        private bool _isError;

        private DataSourceJoinModeViewModel _joinMode;

        private DataSourceFetchModeViewModel _fetchMode;

        private FieldNode _sourceField;

        private bool _isTargetFieldError;

        private bool _isTargetTableError;

        private bool _isSourceFieldError;

        private string _error;

        private FieldNode _targetField;

        public ManualJoinViewModel(IManualJoinCallback callback, TableInfo sourceTable)
        {
            this.Callback = callback;
            this.SourceTable = sourceTable;
            // When the callback, source table, controller or source entity is null, nothing below
            // runs: SourceFields, Comparer and Help stay null and no state listener is attached.
            if (this.Callback != null && sourceTable != null && this.Callback.Atlas != null && this.SourceTable.Entity != null)
            {
                this.Comparer = new NameLabelComparer { State = this.Callback.Atlas.State };
                this.Help = HelpViewModel.CreateFeatureHelp(callback.Atlas, HelpFeatureCodes.AddMore.Manual);

                // Every field node gets the shared application state, as every entity node does
                // later.
                this.SourceFields = this.SourceTable.Entity.Fields.Values.Select(field => new FieldNode(field) { State = this.Callback.Atlas.State }).ToList();
                this.ApplySort(this.SourceFields);

                // Respond to changes to the application state
                PropertyChangedEventManager.AddHandler(this.Callback.Atlas.State, (sender, e) =>
                {
                    // The empty property name subscribes to every property change on the state.
                    // The weak event manager keeps the state object from holding this view model
                    // alive. Refreshing a view re-runs its custom comparer, so orders are
                    // recomputed. Nothing is refreshed once a load has failed.
                    if (!this.IsError)
                    {
                        this.UpdateCollection(this.SourceFields);
                        // Entities is refreshed only after Initialize has finished, whether it
                        // succeeded or not.
                        if (this.IsEntityListLoaded && this.Entities != null)
                        {
                            this.UpdateCollection(this.Entities);
                        }

                        // Target fields are refreshed only once that entity's load attempt has
                        // ended; before then Fields is the empty placeholder list.
                        if (this.TargetTable != null && this.TargetTable.IsEntityLoaded)
                        {
                            this.UpdateCollection(this.TargetTable.Fields);
                        }
                    }
                }, string.Empty);
            }
        }

        private bool IsEntityListLoaded
        {
            get { return this._isEntityListLoaded; }
            set { this.Set(() => this.IsEntityListLoaded, ref this._isEntityListLoaded, value); }
        }

        /// <summary>
        /// The constructor does not fetch entities, so this has to be called after construction.
        /// Each call appends to Entities without clearing it. The fetch runs on a thread-pool
        /// thread, and the loop that adds nodes runs after the await on the calling context. On
        /// failure the error is shown and recorded in Error and IsError, which disables JoinCommand
        /// and stops target loads.
        /// </summary>
        public async Task Initialize()
        {
            using (new BusyCursor())
            {
                this.IsBusy = true;
                try
                {
                    var entityList = await Task.Run(() => this.Callback.Atlas.EntityList(this.Callback.Connection));
                    foreach (var entity in entityList)
                    {
                        this.Entities.Add(new EntityNode(entity) { State = this.Callback.Atlas.State });
                    }

                    this.ApplySort(this.Entities);
                }
                catch (Exception exception)
                {
                    this.Callback.Atlas.ShowErrorMessage("Failed to retrieve entities", exception);
                    this.Error = exception.Message;
                    this.IsError = true;
                }
                finally
                {
                    this.IsBusy = false;
                    this.IsEntityListLoaded = true;
                }
            }
        }

        /// <summary>
        /// Refresh rebuilds the collection's shared default view, re-applying its custom sort. The
        /// cast relies on WPF creating a ListCollectionView for IList collections such as the ones
        /// passed here.
        /// </summary>
        private void UpdateCollection(IEnumerable collection)
        {
            ((ListCollectionView)CollectionViewSource.GetDefaultView(collection)).Refresh();
        }

        /// <summary>
        /// Attaches the comparer to the collection's default view, which is the same view instance
        /// a control bound to that collection uses. Sorting therefore happens in the view, and the
        /// underlying list keeps its original order. Existing SortDescriptions are cleared so only
        /// the comparer decides the order.
        /// </summary>
        private void ApplySort(IEnumerable collection)
        {
            var view = (ListCollectionView)CollectionViewSource.GetDefaultView(collection);
            view.SortDescriptions.Clear();
            view.CustomSort = this.Comparer;
        }

        public RelayCommand BackCommand
        {
            get;
            set;
        }

        public EntityNode TargetTable
        {
            get { return this._targetTable; }

            set
            {
                this.Set(() => this.TargetTable, ref this._targetTable, value);
                // Clearing the target field stops a field from the previously chosen table from
                // staying selected.
                this.TargetField = null;
                // A load starts only on the first selection of a table. IsEntityLoaded is set even
                // after a failed load, so the load is not retried. The returned task is not
                // awaited, so this setter returns at once, and LoadEntity records its own errors
                // in Error and IsError.
                if (value != null && !value.IsEntityLoaded)
                {
                    this.LoadEntity(value).ConfigureAwait(false);
                }

                this.ClearErrorMessages();
            }
        }

        /// <summary>
        /// Does nothing once IsError is set. Otherwise it fetches the entity by name on a worker
        /// thread and sorts the field list before assigning it, so a view bound to Fields already
        /// has the comparer. If EntityByName returns null, Entity stays null and Fields keeps its
        /// empty list, and JoinCommand then reports that no target table is set.
        /// </summary>
        private async Task LoadEntity(EntityNode entityNode)
        {
            if (!this.IsError)
            {
                using (new BusyCursor())
                {
                    entityNode.IsBusy = true;
                    try
                    {
                        var entity = await Task.Run(() => this.Callback.Atlas.EntityByName(this.Callback.Connection, entityNode.Name));
                        if (entity != null)
                        {
                            var fields = entity.Fields.Values.Select(f => new FieldNode(f) { State = this.Callback.Atlas.State }).ToList();
                            this.ApplySort(fields);
                            entityNode.Fields = fields;
                        }

                        entityNode.Entity = entity;
                    }
                    catch (Exception exception)
                    {
                        this.Error = exception.Message;
                        this.IsError = true;
                    }
                    finally
                    {
                        // Runs in finally, so a failed or null load still counts as loaded and the
                        // busy flag is always cleared.
                        entityNode.IsEntityLoaded = true;
                        entityNode.IsBusy = false;
                    }
                }
            }
        }

        public bool IsError
        {
            get { return this._isError; }
            set { this.Set(() => this.IsError, ref this._isError, value); }
        }

        public ObservableCollection<EntityNode> Entities
        {
            get { return this._entities; }
        }

        public List<FieldNode> SourceFields
        {
            get;
            set;
        }

        private TableInfo SourceTable { get; set; }

        public IManualJoinCallback Callback { get; set; }

        public DataSourceJoinModeViewModel JoinMode
        {
            // With nothing chosen, the join mode reads as Inner and the fetch mode as OneToOne, so
            // JoinCommand always has a value to pass.
            get { return this._joinMode ?? DataSourceJoinModeViewModel.Inner; }
            set { this.Set(() => this.JoinMode, ref this._joinMode, value); }
        }

        public DataSourceFetchModeViewModel FetchMode
        {
            get { return this._fetchMode ?? DataSourceFetchModeViewModel.OneToOne; }
            set { this.Set(() => this.FetchMode, ref this._fetchMode, value); }
        }

        public FieldNode SourceField
        {
            get { return this._sourceField; }
            set
            {
                this.Set(() => this.SourceField, ref this._sourceField, value);
                this.ClearErrorMessages();
            }
        }

        /// <summary>
        /// A new command is built on each read, and its CanExecute is !IsError, so any load failure
        /// disables joining. The checks run in this order: source field, then target table with a
        /// loaded Entity, then target field. The first missing one sets Error and its own flag and
        /// stops. For example, with a source field chosen and a target table still loading, Entity
        /// is null and the target-table error is shown.
        /// </summary>
        public RelayCommand JoinCommand
        {
            get
            {
                return new RelayCommand(
                    () =>
                    {
                        try
                        {
                            this.Error = string.Empty;
                            if (this.SourceField == null)
                            {
                                this.Error = "Source fieldVm must be set";
                                this.IsSourceFieldError = true;
                                return;
                            }
                            
                            if (this.TargetTable == null || this.TargetTable.Entity == null)
                            {
                                this.Error = "Target table must be set";
                                this.IsTargetTableError = true;
                                return;
                            }

                            if (this.TargetField == null)
                            {
                                this.Error = "Target fieldVm must be set";
                                this.IsTargetFieldError = true;
                                return;
                            }
                            // The source side is passed as the TableInfo and the target side as
                            // the loaded Entity; only field names are passed for each side.
                            this.Callback.JoinTable(this.SourceTable, this.SourceField.Name, this.TargetTable.Entity, this.TargetField.Name, this.JoinMode.Value, this.FetchMode.Value);
                        }
                        catch (Exception exception)
                        {
                            // Errors thrown by JoinTable are shown to the user but are not
                            // recorded in Error or IsError, so the command stays enabled.
                            this.Callback.Atlas.ShowErrorMessage("Unexpected error when attempting to perform join", exception);
                        }
                    }, () => !this.IsError);
            }
        }

        public bool IsTargetFieldError
        {
            get { return this._isTargetFieldError; }
            set { this.Set(() => this.IsTargetFieldError, ref this._isTargetFieldError, value); }
        }

        public bool IsTargetTableError
        {
            get { return this._isTargetTableError; }
            set { this.Set(() => this.IsTargetTableError, ref this._isTargetTableError, value); }
        }

        public bool IsSourceFieldError
        {
            get { return this._isSourceFieldError; }
            set { this.Set(() => this.IsSourceFieldError, ref this._isSourceFieldError, value); }
        }

        public string Error
        {
            get { return this._error; }
            set { this.Set(() => this.Error, ref this._error, value); }
        }

        public FieldNode TargetField
        {
            get { return this._targetField; }
            set
            {
                this.Set(() => this.TargetField, ref this._targetField, value);
                this.ClearErrorMessages();
            }
        }

        /// <summary>
        /// Clears the text along with the source field, target table and target field error flags.
        /// </summary>
        private void ClearErrorMessages()
        {
            this.Error = string.Empty;
            this.IsSourceFieldError = false;
            this.IsTargetTableError = false;
            this.IsTargetFieldError = false;
        }

        /// <summary>
        /// Built with a null callback and source table, so the constructor's guard skips all setup
        /// and only BackCommand is set.
        /// </summary>
        public static ManualJoinViewModel Sample
        {
            get
            {
                return new ManualJoinViewModel(null, null)
                {
                    BackCommand = new RelayCommand(() => { }),
                };
            }
        }

        public HelpViewModel Help
        {
            get;
            set;
        }
    }

    public class FieldNode : NameLabelBase
    {
        public string Type { get; set; }

        public FieldNode(EntityField entityField)
        {
            this.Name = entityField.GetName();
            this.Label = entityField.GetLabel();
            this.Type = entityField.GetFieldType();
        }
    }

    public class EntityNode : NameLabelBase
    {
        private bool _isBusy;
        public bool IsBusy { get => _isBusy; set => Set(() => IsBusy, ref _isBusy, value); }

        public EntityNode(Entity tempEntity)
        {
            // TempEntity is the entry from the entity list; LoadEntity fetches the full entity by
            // name into Entity.
            this.TempEntity = tempEntity;
            this.Name = this.TempEntity.GetName();
            this.Label = this.TempEntity.GetLabel();
        }

        public Entity TempEntity { get; set; }

        /// <summary>
        /// Plain auto property with no change notification; LoadEntity sets it once a load attempt
        /// has ended.
        /// </summary>
        public bool IsEntityLoaded { get; set; }

        public Entity Entity { get; set; }

        private List<FieldNode> _fields;

        public List<FieldNode> Fields
        {
            // Lazily creates an empty list so bindings and refreshes have a collection before the
            // entity loads; LoadEntity later replaces it with the sorted field list.
            get { return this._fields ?? (this._fields = new List<FieldNode>()); }
            set { this.Set(() => this.Fields, ref this._fields, value); }
        }
    }
}
