/*
 * Wraps one output field for the wizard's style tab, reading and writing its StyleProperties
 * directly, so every setter changes the field's settings. The setters raise change notices so the
 * view re-reads derived flags such as ShowGroupSubtotalOptions and ShowGrandTotalOptions. Group
 * total rows form an ordered chain: each row writes its own IsShowTotal and then calls back into
 * the owning node, which cascades the check to earlier or later rows and re-announces all
 * properties. The static Sample properties build nodes from sample fields with no callback or
 * controller.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query.Presentation;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.StyleField {
    public class EditFieldStyleNode : EditFieldNodeBase {

        /// <summary>
        /// Backs HasReportGroup, which ShowGrandTotalOptions requires to be true.
        /// </summary>
        private bool _hasReportGroup;
        /// <summary>
        /// Rows are added from outside and their order matters, because OnTotalGroupCheckChanged
        /// cascades by position in this collection.
        /// </summary>
        private readonly ObservableCollection<FieldStyleNodeGroupTotal> _groupTotals = new ObservableCollection<FieldStyleNodeGroupTotal>();


        /// <summary>
        /// The Sample nodes pass null for callback and atlas, so Help is built only when a
        /// controller is given.
        /// </summary>
        public EditFieldStyleNode(IEditFieldStyleNodeCallback callback, IAtlasController atlas, IOutputField field) {
            Callback = callback;
            Atlas = atlas;
		    if (Atlas != null) {
				Help = HelpViewModel.CreateFeatureHelp( Atlas, HelpFeatureCodes.StyleProperties );
			}
            Info = field;
        }

        private IEditFieldStyleNodeCallback Callback { get; set; }
        private IAtlasController Atlas { get; set; }

        public IOutputField Info { get; set; }

        public override string Label => Info.DisplayLabel;

        /// <summary>
        /// Only a FieldVM can report itself missing; any other IOutputField kind yields false.
        /// </summary>
        public override bool IsMissing => Info is FieldVM field && field.IsMissing;

        public override string ErrorMessage {
            get {
                if (Info is FieldVM field && field.IsMissing) {
                    // The error text combines the field's name with its data source's name.
                    return string.Format(MISSING_FIELD_ERROR_TEMPLATE, field.Name, field.DataSource.Name);
                }
                return string.Empty;
            }
        }

        public override string TabTitle => "STYLE";

        public Aggregation TotalAggregation {
            get { return Info.StyleProperties.TotalAggregation; }
            set {
                Info.StyleProperties.TotalAggregation = value;
                // An empty property name tells WPF that every property changed, so the subtotal
                // and grand total flags derived from TotalAggregation are re-read.
                RaisePropertyChanged(string.Empty);
            }
        }

        public ObservableCollection<FieldStyleNodeGroupTotal> GroupTotals => _groupTotals;

        public static EditFieldStyleNode Sample {
            get {
                FieldVM.CreateSamples(out var _, out var fieldsVMs);

                var result = new EditFieldStyleNode(null, null, fieldsVMs[0]);

                // Takes the second to fourth sample fields as group total rows; these rows carry
                // only a label, with null Callback and GroupTotal.
                result.GroupTotals.AddRange(fieldsVMs.Skip(1).Take(3).Select(f => new FieldStyleNodeGroupTotal(f.DisplayLabel, null, null)));

                return result;
            }
        }

        public static EditFieldStyleNode SampleGroup {
            get {
                FieldVM.CreateSamples(out var _, out var fieldsVMs);

                // StyleType is set by the initializer after the constructor runs; StyleType raises
                // no change notice.
                var result = new EditFieldStyleNode(null, null, fieldsVMs[0]) {
                    StyleType = FieldStyleType.ReportGroup
                };

                result.GroupTotals.AddRange(fieldsVMs.Skip(1).Take( 3 ).Select( f => new FieldStyleNodeGroupTotal( f.DisplayLabel, null, null ) ) );

                return result;
            }
        }

        public static EditFieldStyleNode SampleMatrixSide {
            get {
                FieldVM.CreateSamples(out var _, out var fieldsVMs);

                var result = new EditFieldStyleNode(null, null, fieldsVMs[0]) {
                    StyleType = FieldStyleType.MatrixSide
                };

                return result;
            }
        }

        public static EditFieldStyleNode SampleMatrixTop {
            get {
                FieldVM.CreateSamples(out var _, out var fieldsVMs);

                var result = new EditFieldStyleNode(null, null, fieldsVMs[0]) {
                    StyleType = FieldStyleType.MatrixTop
                };

                return result;
            }
        }

        public static EditFieldStyleNode SampleMatrixValue {
            get {
                FieldVM.CreateSamples(out var _, out var fieldsVMs);

                var result = new EditFieldStyleNode(null, null, fieldsVMs[0]) {
                    StyleType = FieldStyleType.MatrixValue
                };

                return result;
            }
        }

        public static EditFieldStyleNode SampleLookup {
            get {
                FieldVM.CreateSamples(out var _, out var fieldsVMs);

                var result = new EditFieldStyleNode(null, null, fieldsVMs[0]) {
                    StyleType = FieldStyleType.Lookup
                };

                return result;
            }
        }

        public bool HasReportGroup {
            get { return _hasReportGroup; }
            set { Set(() => this.HasReportGroup, ref _hasReportGroup, value); }
        }

        /// <summary>
        /// Subtotal options need a chosen aggregation and at least one group total row.
        /// </summary>
        public bool ShowGroupSubtotalOptions {
            get { return TotalAggregation != Aggregation.None && GroupTotals.Any(); }
        }

        /// <summary>
        /// With HasReportGroup true and an aggregation other than None, the result is true when
        /// there are no rows or when every row is checked. For example, rows checked, checked,
        /// unchecked give false. Without a report group, the result is always false.
        /// </summary>
        public bool ShowGrandTotalOptions {
            get {
                if (HasReportGroup && TotalAggregation != Aggregation.None ) {
                    if (GroupTotals.Any()) {
                        return GroupTotals.All(g => g.IsChecked);
                    }

                    return true;
                }

                return false;

            }
        }

        public FieldStyleType StyleType { get; set; }

        public bool IsMatrixTotalRow {
            get { return Info.StyleProperties.IsMatrixTotalRow; }
            set {
                Info.StyleProperties.IsMatrixTotalRow = value;
                RaisePropertyChanged(() => IsMatrixTotalRow);
                // The owner is told about the new flag before TotalAggregation is announced, so
                // the view reads the aggregation after grouping state is updated.
                Callback.UpdateGroupingState(this);
                RaisePropertyChanged( () => TotalAggregation );
            }
        }

        /// <summary>
        /// Unlike IsMatrixTotalRow, this setter does not notify the callback.
        /// </summary>
        public bool IsMatrixTotalColumn {
            get { return Info.StyleProperties.IsMatrixTotalColumn; }
            set {
                Info.StyleProperties.IsMatrixTotalColumn = value;
                RaisePropertyChanged( () => IsMatrixTotalColumn );
            }
        }



        public ApplicationState State => Atlas.State;


        /// <summary>
        /// Each read builds a new command. It is enabled only once PickLookupAction is assigned. An
        /// exception from the action is shown through the controller instead of being rethrown.
        /// </summary>
        public RelayCommand PickLookupReturnLocationCommand {
            get {
                return new RelayCommand( 
                    () => {
                        try {
                            PickLookupAction( Info );
                        } catch (Exception ex) {
                            Atlas.ShowErrorMessage("Failed to pick lookup return location", ex );
                        }
                    },
                    () => PickLookupAction != null
                );
            }
        }

        public Action<IOutputField> PickLookupAction { get; set; }


        /// <summary>
        /// For rows A, B, C and D, checking C also checks A and B, because TakeWhile stops before
        /// C. Unchecking B unchecks B, C and D, because SkipWhile starts at B. SetIsChecked is used
        /// so the cascade does not call back into this method.
        /// </summary>
        public void OnTotalGroupCheckChanged(FieldStyleNodeGroupTotal groupTotal) {
            if (groupTotal.IsChecked) {
                foreach ( var node in GroupTotals.TakeWhile( node => node != groupTotal ) ) {
                    node.SetIsChecked(true);
                }
            } else {
                foreach ( var node in GroupTotals.SkipWhile( node => node != groupTotal ) ) {
                    node.SetIsChecked(false);
                }
            }

            RaisePropertyChanged(string.Empty);
        }

    }


    public class FieldStyleNodeGroupTotal : GalaSoft.MvvmLight.ViewModelBase {
        public EditFieldStyleNode Callback { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// The getter and setter go through GroupTotal.IsShowTotal. After storing a value, the
        /// setter hands the row to the owner for the cascade.
        /// </summary>
        public bool IsChecked {
            get { return GroupTotal.IsShowTotal; }
            set {
                if (SetIsChecked(value)) {
                    Callback.OnTotalGroupCheckChanged(this);
                }
            }
        }

        /// <summary>
        /// Always returns true, so the IsChecked setter calls the owner even when the value did not
        /// change.
        /// </summary>
        public bool SetIsChecked(bool value) {
            GroupTotal.IsShowTotal = value;
            RaisePropertyChanged(() => IsChecked);
            return true;
        }


        public FieldStyleNodeGroupTotal(string label, EditFieldStyleNode callback, NewReportGroupTotal groupTotal) {
            Label = label;
            Callback = callback;
            GroupTotal = groupTotal;
        }

        public NewReportGroupTotal GroupTotal { get; set; }
    }

}
