/*
 * Represents one filter in the filter wizard tree, pairing entity field metadata with a NewFilter
 * that holds the criteria text. LoadInfo subscribes to the filter's PropertyChanged through the
 * weak event manager, so any change to the filter recomputes CriteriaState. Empty criteria give a
 * warning, and criteria starting with "=" are checked against the controller's references. Adding,
 * removing, picking, browsing and editing properties are handed to the IFilterNodeCallback, while
 * the clear and set-criteria commands write Info.Criteria themselves. Outside design mode the
 * constructor takes a filter generation editor from the callback, which FilterLayoutParent uses to
 * read and move the node's layout group.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Controls.MVM.FilterGeneration.ViewModel;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using GalaSoft.MvvmLight.Command;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Common
{
    /// <summary>
    /// Tree node item for Filters. Contains DataSource extension and filter
    /// extension as <seealso cref="PredefinedFilter" />
    /// </summary>
    public class FilterNode : GalaSoft.MvvmLight.ViewModelBase, IEditFilter, IEditField
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterNode"/> class.
        /// </summary>
        /// <param name="entityField">The entity field.</param>
        /// <param name="callback">The filter callback.</param>
        /// <param name="info">The filter.</param>
        public FilterNode(EntityField entityField, IFilterNodeCallback callback, NewFilter info)
        {
            this.EntityField = entityField;
            this.Callback = callback;

            // Name, Label and Type from metadata come first; LoadInfo only fills Name and Label
            // when they are still empty.
            if (EntityField != null)
            {
                this.Name = this.EntityField.GetName();
                this.Label = this.EntityField.GetLabel();
                this.Type = this.EntityField.GetFieldType();
            }

            // Callback is assigned before this, so UpdateCriteriaState can compute the initial
            // state. Without a callback the state stays at its default.
            this.LoadInfo(info);

            // In the designer the callback is not asked for an editor, so FilterGenerationEditor
            // stays null there.
            if (!this.IsInDesignMode)
            {
                // Fetched once here; the private setter means the node keeps this editor from then
                // on.
                this.FilterGenerationEditor = callback.GetFilterGenerationEditor();
            }
        }

        /// <summary>
        /// Gets or sets the entity field.
        /// </summary>
        /// <value>The entity field.</value>
        public EntityField EntityField { get; set; }

        /// <summary>
        /// Gets or sets the filter callback.
        /// </summary>
        /// <value>The filter callback.</value>
        public IFilterNodeCallback Callback { get; set; }

        /// <summary>
        /// Gets or sets the main table.
        /// </summary>
        /// <value>The main table.</value>
        Entity _mainTable;
        public Entity MainTable {
            get { return _mainTable; }
            set
            {
                Set(() => MainTable, ref _mainTable, value);
                RaisePropertyChanged(() => HasMainTable);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this filter has main table.
        /// </summary>
        /// <value><c>true</c> if this instance has main table; otherwise, <c>false</c>.</value>
        public bool HasMainTable {
            get {
                return MainTable != null;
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
                // The CanExecute part keeps browsing disabled while MainTable is null.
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
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>
        /// The label.
        /// </value>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is an auto report.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is auto report; otherwise, <c>false</c>.
        /// </value>
        public bool IsAutoReport
        {
            get;
            set;
        }

        private bool _isSelected;
        /// <summary>
        /// Gets or sets a value indicating whether this is selected.
        /// </summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(()=> IsSelected, ref _isSelected, value); }
        }

        /// <summary>
        /// Loads the filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        public void LoadInfo(NewFilter filter)
        {
            // The old filter is unhooked before it is replaced. This stops the node reacting to
            // it, and a reload of the same filter does not register twice.
            // PropertyChangedEventManager holds the node weakly, so the filter alone does not keep
            // it alive.
            if (Info != null)
            {
                PropertyChangedEventManager.RemoveHandler(Info, OnFilterChanged, string.Empty);
            }

            Info = filter;

            // Runs before subscribing. With a null filter it does nothing, so CriteriaState keeps
            // its previous value.
            UpdateCriteriaState();

            if (Info != null)
            {
                // An empty property name subscribes to changes of every property, not only
                // Criteria.
                PropertyChangedEventManager.AddHandler(Info, OnFilterChanged, string.Empty);

                if (string.IsNullOrEmpty(this.Name))
                {
                    this.Name = Info.Name;
                }
                // Label falls back to the filter's label and then to Name. With Info.Label "" and
                // Name "Region", Label becomes "Region".
                if (string.IsNullOrEmpty(this.Label))
                {
                    this.Label = string.IsNullOrEmpty(Info.Label)
                                      ? this.Name
                                      : this.Info.Label;
                }
            }

        }

        /// <summary>
        /// Gets a list of criteria control names.
        /// </summary>
        /// <value>The criteria control names.</value>
        public List<string> ControlNames
        {
            get
            {
                // Any exception, including one from a missing callback, becomes an empty list, so
                // a bound list shows nothing instead of failing.
                try
                {
                    return Callback.Atlas.Core.GetControlNames().ToList();
                }
                catch
                {
                    return new List<string>();
                }
            }
        
        }

        /// <summary>
        /// Called when [filter changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnFilterChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Called for any property change on the filter, so the state is recomputed even when
            // Criteria did not change.
            UpdateCriteriaState();
        }

        /// <summary>
        /// Updates the criteria state.
        /// </summary>
        private void UpdateCriteriaState()
        {
            // Needs both the filter and the callback; otherwise the previous state is left
            // untouched.
            if (Info != null && Callback != null)
            {
                // There are three outcomes. "" or null gives Warning. "=Region" gives Normal if
                // the controller knows that reference, and the callback's UnresolvedFilterState if
                // not. A literal such as "42" gives Normal.
                if (string.IsNullOrEmpty(Info.Criteria))
                {
                    this.CriteriaState = FilterCriteriaState.Warning;
                }
                else if (Info.Criteria.StartsWith("="))
                {
                    this.CriteriaState = Callback.Atlas.IsReferenceExist(Info.Criteria)
                        ? FilterCriteriaState.Normal
                        : Callback.State.UnresolvedFilterState;
                }
                else
                {
                    this.CriteriaState = FilterCriteriaState.Normal;
                }
            }
        }

        /// <summary>
        /// Keeps the enum's default value until the first UpdateCriteriaState that has both a
        /// filter and a callback.
        /// </summary>
        FilterCriteriaState _criteriaState;
        
        /// <summary>
        /// Gets or sets the criteria state.
        /// </summary>
        /// <value>The criteria state.</value>
        public FilterCriteriaState CriteriaState
        {
            get { return _criteriaState; }
            set { Set(() => CriteriaState, ref _criteriaState, value); }
        }

        /// <summary>
        /// Gets the filter implementation for save/load purposes and also
        /// to support common interfaces such as <see cref="IEditFilter"/>.
        /// </summary>
        /// <value>The filter.</value>
        public NewFilter Info
        {
            // A plain auto-property. Assigning it directly skips LoadInfo, so there is no change
            // listener, no state update and no PropertyChanged for it.
            get;
            set;
        }

        #region Command Actions

        /// <summary>
        /// Gets the toggle (select|deselect) command.
        /// </summary>
        /// <value>The toggle command.</value>
        public RelayCommand ToggleCommand
        {
            get
            {
                return new RelayCommand(() =>
                {

                    // As in FieldNode, the current selection picks add or remove, and the callback
                    // decides whether IsSelected changes.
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
        /// Creates the sample filter node.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="criteria">The criteria.</param>
        /// <returns>A sample filter node.</returns>
        public static FilterNode CreateSample(string fieldName, string criteria )
        {
            // Builds a NewFilter from two null arguments and a node with no entity field or
            // callback. The filter already carries the name and label, and the node initializer
            // sets them again after the constructor's LoadInfo.
            var filter = new NewFilter(null, null)
                {
                    Name = fieldName,
                    Label = fieldName,
                    Criteria = criteria
                };

            // With no callback, the node's criteria state never updates and ControlNames returns
            // an empty list.
            return new FilterNode(null, null, filter)
                {
                    Name = fieldName,
                    Label = fieldName
                };
            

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
                    // Removal is left to the callback, which receives the node.
                    this.Callback.OnRemoveField(this);
                });
            }
        }

        /// <summary>
        /// Gets the pick filter command.
        /// </summary>
        /// <value>
        /// The pick filter command.
        /// </value>
        public RelayCommand PickCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Picking criteria is left to the callback, which receives the node.
                    Callback.OnPickFilter(this);
                });
            }
        }

        /// <summary>
        /// Gets the clear criteria command.
        /// </summary>
        /// <value>
        /// The clear command.
        /// </value>
        public RelayCommand ClearCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Clearing leaves empty criteria, so the state becomes Warning. The explicit
                    // call recomputes it whether or not NewFilter raises a change for Criteria.
                    Info.Criteria = string.Empty;
                    UpdateCriteriaState();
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
                    // Property editing is handed to the callback together with the node.
                    this.Callback.OnEditProperties(this);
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
        /// Gets the Filter implementation for save/load purposes and also
        /// to support common interfaces such as <see cref="IEditFilter"/>.
        /// </summary>
        /// <value>The filter.</value>
        public NewFilter Filter
        {
            get
            {
                return Info;
            }
        }

        /// <summary>
        /// Gets the filter generation editor.
        /// </summary>
        /// <value>The filter generation editor.</value>
        public FilterGenerationTemplateEditorViewModel FilterGenerationEditor { get; private set; }

        /// <summary>
        /// Gets the set criteria command.
        /// </summary>
        /// <value>The set criteria command.</value>
        public RelayCommand<string> SetCriteriaCommand
        {
            get
            {
                return new RelayCommand<string>((name)=>
                    {
                        // The picked name is stored as a reference: "Region" becomes "=Region",
                        // which UpdateCriteriaState then checks against the controller's
                        // references.
                        Info.Criteria = "=" + name;
                        UpdateCriteriaState();
                    });
            }
        }

        /// <summary>
        /// Gets or sets the filter layout group.
        /// </summary>
        /// <value>
        /// The filter layout parent.
        /// </value>
        public FilterLayoutEditorViewModel FilterLayoutParent
        {
            // Layout group membership is kept by the filter generation editor, not by the node,
            // and the getter asks the editor each time.
            get { return FilterGenerationEditor?.GetFilterLayout( this); }
            set 
            { 
                // The editor moves the node first, and the change is raised afterwards so bindings
                // re-read through the getter. Without an editor the move is skipped, but the
                // change is still raised.
                FilterGenerationEditor?.ChangeFilterLayout(this,value); 
                this.RaisePropertyChanged(() => FilterLayoutParent);
            }
        }
        /// <summary>
        /// Gets a value indicating whether this instance can generate filter.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can generate filter; otherwise, <c>false</c>.
        /// </value>
        public bool CanGenerateFilter
        {
            // Read from the callback on every access.
            get { return Callback.CanGenerateFilter; }
        }
        /// <summary>
        /// Gets a value indicating whether this filter is incremental.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is incremental; otherwise, <c>false</c>.
        /// </value>
        public Visibility IncrementalVisibility
        {
            get
            {
                // Filter is the same object as Info, so this needs a loaded filter.
                return Filter.IsIncrementalFilter
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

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
                return this.Callback.IsPrimaryMasterQuery
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }


        #endregion
    }
}
