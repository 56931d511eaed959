/*
 * Represents one selectable output field in the query wizard tree, pairing the entity field's
 * metadata with a FieldVM that carries the field's output settings. Selection, removal, browsing
 * the main table and editing properties are handed to the IFieldNodeCallback, which decides what
 * actually changes. Sort order, aggregation and date rounding are written straight into
 * Info.DataProperties, and renaming goes through NewQueryHelper. The metadata constructor needs a
 * non-null FieldVM because LoadInfo reads its DataSource at once. The callback-only constructor
 * leaves Info null until LoadInfo is called, so commands that touch Info cannot run before then.
 */
using System;
using System.Windows;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Common
{
    /// <summary>
    /// Tree node item for Fields. Contains tree node data and output field info.
    /// </summary>
    public class FieldNode : GalaSoft.MvvmLight.ViewModelBase, IEditOutputField, IEditField
    {
        #region Fields

        /// <summary>
        /// Gets the entity field.
        /// </summary>
        /// <value>The entity field.</value>
        EntityField EntityField { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldNode"/> class.
        /// </summary>
        /// <param name="entityField">The entity field.</param>
        /// <param name="callback">The callback.</param>
        /// <param name="fieldVm">The field vm.</param>
        public FieldNode(EntityField entityField,
            IFieldNodeCallback callback, FieldVM fieldVm)
        {
            this.EntityField = entityField;
            this.Callback = callback;

            // Metadata supplies the name first. LoadInfo only falls back to the FieldVM's name
            // when this step left Name empty, including when entityField is null.
            if (EntityField != null)
            {
                this.Name = this.EntityField.GetName();
                // ContainsKey guards the indexer, so a missing attribute gives false instead of an
                // exception. Only a value equal to Boolean.TrueString marks the field unique.
                IsUniqueField = this.EntityField.Attributes.ContainsKey("UniqueField") &&
                    this.EntityField.Attributes["UniqueField"].Equals(Boolean.TrueString);
            }
           
            // Runs after the metadata name is set, which is why the fallback in LoadInfo can tell
            // whether a name already exists.
            this.LoadInfo(fieldVm);
            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldNode" /> class.
        /// </summary>
        public FieldNode(IFieldNodeCallback callback)
        {
            // Sets nothing but the callback. Name, Info, IsUniqueField and the cache flag keep
            // their defaults until LoadInfo or the setters fill them.
            this.Callback = callback;
        }

        #endregion

        /// <summary>
        /// Gets or sets the callback.
        /// </summary>
        /// <value>The callback.</value>
        public IFieldNodeCallback Callback { get; set; }

        /// <summary>
        /// Gets or sets the main table.
        /// </summary>
        /// <value>The main table.</value>
        Entity _mainTable;
        public Entity MainTable
        {
            get { return _mainTable; }
            set
            {
                // HasMainTable is derived from this property, so its change is raised by hand to
                // refresh bindings that use it.
                Set(() => MainTable, ref _mainTable, value);
                RaisePropertyChanged(() => HasMainTable);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the field has a main table.
        /// </summary>
        /// <value><c>true</c> if this instance has main table; otherwise, <c>false</c>.</value>
        public bool HasMainTable { get { return MainTable != null; } }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        private bool _isSelected;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {   _isSelected = value;
                // Raised on every assignment, even when the value is unchanged, unlike the Set
                // calls used by the other properties.
                RaisePropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// Loads the field info.
        /// </summary>
        /// <param name="fieldVm">The field vm.</param>
        public void LoadInfo(FieldVM fieldVm)
        {
            // Can be called again to swap the FieldVM. fieldVm must not be null, because its
            // DataSource is read right after the assignment.
            this.Info = fieldVm;

            // Recomputed on every load. A field from a Cache data source never shows the key
            // icon; see DisplayKeyIcon.
            this.IsCacheField = fieldVm.DataSource.DsType ==
                DataSourceType.Cache;

            // Fills Name only when nothing has set it yet, so a name taken from the entity field
            // is kept.
            if (string.IsNullOrEmpty(this.Name) && Info != null)
            {
                this.Name = Info.Name;
            }
            
        }

        /// <summary>
        /// Gets or sets a value indicating whether the field is unique or a primary key.
        /// </summary>
        /// <value><c>true</c> if the field is unique; otherwise, <c>false</c>.</value>
        public bool IsUniqueField { get; set; }

        /// <summary>
        /// Gets a value indicating whether the key indicator should be displayed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the key indicator is displayed; otherwise, <c>false</c>.
        /// </value>
        public bool DisplayKeyIcon
        {
            get
            {
                // Both conditions are needed. For example, a field whose UniqueField attribute is
                // "True" but whose data source is a Cache gives false.
                return this.IsUniqueField && !this.IsCacheField; 
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is an AutoReport field.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is auto report field; otherwise, <c>false</c>.
        /// </value>
        public bool IsAutoReport { get; set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Info is formatted through its own ToString. With Info null the bracketed part is
            // empty, for example "Amount ()".
            return string.Format("{0} ({1})", this.Name, this.Info);
        }


        #region Command Actions

        private FieldVM _info;

        /// <summary>
        /// Gets the field info.
        /// </summary>
        /// <value>The field info.</value>
        public FieldVM Info {
            get { return _info; }
            // The setter is private, so LoadInfo is the only way Info changes, and Set raises
            // PropertyChanged for it.
            private set { Set(() => Info, ref _info, value); }
        }

        /// <summary>
        /// Gets my remove command.
        /// </summary>
        /// <value>My remove command.</value>
        public RelayCommand RemoveCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The node does not change its own selection here; the callback decides what
                    // removal means.
                    this.Callback.OnRemoveField(this);
                });
            }
        }

        /// <summary>
        /// Gets the toggle (select|deselect) command.
        /// </summary>
        /// <value>The toggle command.</value>
        public RelayCommand ToggleCommand {
            get {
                return new RelayCommand(() =>
                    {

                        // Picks the action from the current selection: an unselected node asks to
                        // be added and a selected one asks to be removed. IsSelected itself only
                        // changes if the callback sets it.
                        if (!this.IsSelected)
                        {
                            this.Callback.OnAddField(this);
                        }
                        else
                        {
                            this.Callback.OnRemoveField(this);
                        }
                    });
            
            }
        }

        /// <summary>
        /// Gets the browse main table command.
        /// </summary>
        /// <value>The browse main table command.</value>
        public RelayCommand BrowseMainTableCommand
        {
            get
            {
                // The CanExecute part disables browsing while MainTable is null, and the node
                // itself is passed so the callback can read its MainTable.
                return new RelayCommand(() =>
                {
                    this.Callback.OnBrowseMainTable(this);
                }, 
                () => {
                        return HasMainTable;
                }
                );
            }
        }

        /// <summary>
        /// Gets the sort relay command.
        /// </summary>
        /// <value>The sort command.</value>
        public RelayCommand<SortOrder> SortCommand
        {
            get
            {
                return new RelayCommand<SortOrder>(sort =>
                {
                    // Writes into Info's DataProperties without telling the callback, so Info must
                    // already be loaded.
                    Info.DataProperties.SortOrder = sort;

                });
            }
        }

        /// <summary>
        /// Gets the aggregate relay command.
        /// </summary>
        /// <value>The aggregate command.</value>
        public RelayCommand<Aggregation> AggregateCommand
        {
            get
            {
                return new RelayCommand<Aggregation>(aggregation =>
                {
                    // Same pattern as SortCommand: the chosen aggregation goes straight into
                    // DataProperties.
                    Info.DataProperties.Aggregation = aggregation;
                    
                });
            }
        }

        /// <summary>
        /// Gets the date rounding command.
        /// </summary>
        /// <value>The date rounding command.</value>
        public RelayCommand<DataRoundingType> DateRoundingCommand
        {
            get
            {
                return new RelayCommand<DataRoundingType>(round =>
                {
                    // Same pattern again, for the date rounding type.
                    Info.DataProperties.DateRounding = round;
                });
            }
        }

        /// <summary>
        /// Gets the edit properties command.
        /// </summary>
        /// <value>The edit properties command.</value>
        public RelayCommand EditPropertiesCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Property editing is left to the callback, which receives the node.
                    this.Callback.OnEditProperties(this);
                });
            
            }
        }

        private bool _isActive;

        /// <summary>
        /// Gets or sets a value indicating whether the field is active.
        /// </summary>
        /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
        public bool IsActive
        {
            get
            { return _isActive; }
            set
            { Set(() => IsActive, ref _isActive, value); }
        }

        /// <summary>
        /// Gets the toggle rename command.
        /// </summary>
        /// <value>The toggle rename command.</value>
        public RelayCommand ToggleRenameCommand
        {
            get {
                return new RelayCommand(() =>
                    {
                        // Only switches rename mode on; RenameCommand does not reset it.
                        this.IsRenamingLabel = true;
                    });
            }
        }

        private bool _isRenamingLabel;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is renaming label.
        /// </summary>
        /// <value><c>true</c> if this instance is renaming label; otherwise, <c>false</c>.</value>
        public bool IsRenamingLabel
        {
            get { return _isRenamingLabel; }
            set { Set(()=> IsRenamingLabel, ref _isRenamingLabel, value); }
        }


        /// <summary>
        /// Gets the rename command.
        /// </summary>
        /// <value>The rename command.</value>
        public RelayCommand<string> RenameCommand
        {
            get
            {
                return new RelayCommand<string>(customLabel =>
                {
                    // A rename on a node without Info is ignored. Otherwise NewQueryHelper
                    // receives the new text together with the connection name of the field's data
                    // source and the controller's ResolveColumnLabel.
                    if (Info != null)
                    {
                        string connectionName = Info.DataSource.ServerQueryVm.ConnectionName;
                        NewQueryHelper.SetCustomLabel(Info, customLabel, 
                            connectionName, Callback.Atlas.ResolveColumnLabel);
                    }
                });
            }
        }

        private bool _isEditing;
        /// <summary>
        /// Gets or sets a value indicating whether this tree node instance is in edit mode.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is editing; otherwise, <c>false</c>.
        /// </value>
        public bool IsEditing
        {
            get { return _isEditing; }
            set { Set(() => IsEditing, ref _isEditing, value); }
        }
        /// <summary>
        /// Gets the Field implementation for save/load purposes and also
        /// to support common interfaces such as <see cref="IEditOutputField"/>.
        /// </summary>
        /// <value>The Field.</value>
        public IOutputField Field
        {
            // Exposes the same FieldVM as Info through IOutputField; it is null until LoadInfo has
            // run.
            get { return this.Info; }
        }
        #endregion

        /// <summary>
        /// Gets the primary master query visibility.
        /// </summary>
        /// <value>
        /// The primary master query visibility.
        /// </value>
        public Visibility IsPrimaryMasterQueryVisibility
        {
            get
            {
                // Read from the callback on each access, so Callback must be set.
                return this.Callback.IsPrimaryMasterQuery
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is cache field.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is cache field; otherwise, <c>false</c>.
        /// </value>
        bool IsCacheField { get; set; }

    }
}
