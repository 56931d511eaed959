/*
 * Adapts two delegates to the add and remove operations for a filter; a null delegate makes its
 * call do nothing. EditFilterNode wraps one NewFilter for the filter tab. Its properties read and
 * write the filter, and any change the filter raises is re-announced as a change to all of the
 * node's properties. Picking, lookup and table browsing go to the callback, while adding and
 * removing go to the operations object. Failures while toggling or browsing are shown through the
 * controller's error message.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.FieldLookup;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.Filter {
    public class FilterEditorCallbacks : IEditFilterNodeOperations {

        public FilterEditorCallbacks(Action<NewFilter> onAddCallback, Action<NewFilter> onRemoveCallback) {
            OnRemoveCallback = onRemoveCallback;
            OnAddCallback = onAddCallback;
        }

        private Action<NewFilter> OnRemoveCallback { get; }
        private Action<NewFilter> OnAddCallback { get; }

        public void OnAddFilter(NewFilter filter) {
            OnAddCallback?.Invoke(filter);
        }

        public void OnRemoveFilter(NewFilter filter) {
            OnRemoveCallback?.Invoke(filter);
        }

    }


    public sealed class EditFilterNode : EditFieldNodeBase {
        public EditFilterNode( IAtlasController atlas, NewFilter info, IEditFilterNodeCallback callback, IEditFilterNodeOperations operations ) {
            Atlas = atlas;
            Filter = info;
            Callback = callback;
            Operations = operations;
		    if (Atlas != null) {
				Help = HelpViewModel.CreateFeatureHelp( Atlas, HelpFeatureCodes.FilterProperties );
			}
            // PropertyChangedEventManager holds the listener weakly, so the filter does not keep
            // this node alive. The empty name subscribes to every property of the filter, and each
            // change re-raises all of this node's properties.
            PropertyChangedEventManager.AddHandler(Filter, (a, b) => RaisePropertyChanged(string.Empty), string.Empty);
        }

        private IEditFilterNodeCallback Callback { get; set; }
        private IEditFilterNodeOperations Operations { get; set; }

        public IAtlasController Atlas { get; set; }

		public NewFilter Filter { get; set; }

        public string Criteria {
            get { return Filter.Criteria; }
            set {
                Filter.Criteria = value;
                // Announcing all properties also refreshes ErrorMessage and the other values that
                // derive from the filter.
                RaisePropertyChanged(string.Empty);
            }
        }
        
        public bool IsPassThrough {
            get { return Filter.IsPassThrough; }
            set {
                Filter.IsPassThrough = value;
                RaisePropertyChanged(string.Empty);
            }
        }

        public override string Label => Filter.Label;

		public override bool IsMissing => Filter.IsMissing;

        /// <summary>
        /// ErrorMessage is empty unless the filter is missing; otherwise it names the filter and
        /// its data source.
        /// </summary>
        public override string ErrorMessage {
			get {
                var info = Filter;
                if (!IsMissing) {
                    return string.Empty;
                }

                return string.Format( MISSING_FIELD_ERROR_TEMPLATE, info.Name, info.DataSource.Name );
            }
		}

        public override string TabTitle => "FILTER";

        /// <summary>
        /// Each read builds a new command, which stays disabled when the node has no callback.
        /// </summary>
        public RelayCommand PickCommand {
            get {
                return new RelayCommand(
                    () => {
                        Callback.OnPick(this);
                    },
                    () => Callback != null
                );
            }
        }

        public RelayCommand LookupCommand {
            get {
                return new RelayCommand(
                    () => {
                        Callback.OnLookupFilter( this );
                    },
                    () => Callback != null
                );
            }
        }

        private FieldLookupViewModel _fieldLookupDetails;

        public FieldLookupViewModel FieldLookupDetails {
            get {
                return _fieldLookupDetails;
            }
            set {
                // MVVM Light's Set stores the value and raises a change notice only when the new
                // value differs.
                Set( () => FieldLookupDetails, ref _fieldLookupDetails, value );
            }
        }

        /// <summary>
        /// This command has no CanExecute, so it is always enabled. IsExist decides whether to
        /// remove or add the filter, and it is re-announced afterwards so the view shows the new
        /// state.
        /// </summary>
        public RelayCommand ToggleIsExistCommand {
            get {
                return new RelayCommand(
                   () => {
                        try {
                            if ( IsExist ) {
                                Operations.OnRemoveFilter(Filter);
                            } else {
                                Operations.OnAddFilter(Filter);
                            }
                            RaisePropertyChanged(() => IsExist);
                        } catch (Exception ex) {
                            Atlas?.ShowErrorMessage("Unexpected error when toggling filter", ex);
                        }
                    }
                );
            }
        }

        /// <summary>
        /// The command is enabled only when a callback exists and that callback agrees that this
        /// node's table can be browsed.
        /// </summary>
        public RelayCommand BrowseTableCommand {
            get {
                return new RelayCommand(
                    () => {
                        try {
                            Callback.OnBrowseFilterTable( this );
                        } catch (Exception ex) {
                            Atlas?.ShowErrorMessage("Unexpected error when browsing table", ex);
                        }
                    },
                    () => Callback != null && Callback.CanBrowseFilterTable(this)
                );
            }
        }

        public bool CanAddRemove { get; set; }

        /// <summary>
        /// Collapsed rather than Hidden, so the split controls take no layout space when splitting
        /// is off.
        /// </summary>
        public Visibility SplitFiltersVisibility {
            get {
                if (!CanSplitFilters)
                    return Visibility.Collapsed;

                return Visibility.Visible;
            }
        }

        public bool CanSplitFilters { get; set; }
    }
}
