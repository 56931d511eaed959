/*
 * Adapts two delegates to the add and remove operations for a field, ignoring a null delegate.
 * EditFieldNode wraps one FieldVM for the data tab: its label and missing state come from the
 * field. Its toggle command adds or removes the field through the operations object, depending on
 * IsExist. Table browsing is handed to the callback, and failures are shown through the
 * controller.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.DataField {
    public class FieldEditorCallbacks : IEditFieldNodeOperations {

        public FieldEditorCallbacks( Action<FieldVM> onAddCallback, Action<FieldVM> onRemoveCallback ) {
            OnRemoveCallback = onRemoveCallback;
            OnAddCallback = onAddCallback;
        }

        private Action<FieldVM> OnRemoveCallback { get; }
        private Action<FieldVM> OnAddCallback { get; }

        public void OnAddField(FieldVM fieldVm) {
            OnAddCallback?.Invoke(fieldVm);
        }

        public void OnRemoveField(FieldVM filter) {
            OnRemoveCallback?.Invoke(filter);
        }

    }


    public sealed class EditFieldNode : EditFieldNodeBase {
        /// <summary>
        /// Help is created only when a controller is given.
        /// </summary>
        public EditFieldNode(IAtlasController atlas, FieldVM info, IEditFieldNodeCallback callback, IEditFieldNodeOperations operations) {
            Atlas = atlas;
		    if (Atlas != null) {
				Help = HelpViewModel.CreateFeatureHelp( Atlas, HelpFeatureCodes.FieldProperties );
			}
            Info = info;
            Callback = callback;
            Operations = operations;
        }

        private IEditFieldNodeCallback Callback { get; set; }
        private IEditFieldNodeOperations Operations { get; set; }

        public IAtlasController Atlas { get; set; }

        public FieldVM Info { get; set; }

        public override string Label => Info.DisplayLabel;

        public override bool IsMissing => Info.IsMissing;

        /// <summary>
        /// ErrorMessage stays empty for a present field; for a missing one, it names the field and
        /// its data source.
        /// </summary>
        public override string ErrorMessage {
            get {
                var info = Info;
                if ( !IsMissing ) {
                    return string.Empty;
                }

                return string.Format( MISSING_FIELD_ERROR_TEMPLATE, info.Name, info.DataSource.Name );
            }
        }

        public override string TabTitle => "DATA";

        /// <summary>
        /// Unlike the filter toggle, this command is disabled when no operations object was given.
        /// After adding or removing, IsExist is re-announced.
        /// </summary>
        public RelayCommand ToggleIsExistCommand {
            get {
                return new RelayCommand(
                    () => {
                        try {
                            if (IsExist) {
                                Operations.OnRemoveField(Info);
                            } else {
                                Operations.OnAddField(Info);
                            }
                            RaisePropertyChanged(() => IsExist);
                        } catch (Exception ex) {
                            Atlas.ShowErrorMessage("Unexpected error when toggling field", ex);
                        }
                    },
                    () => Operations != null
                );
            }
        }

        public RelayCommand BrowseTableCommand {
            get {
                return new RelayCommand(
                    () => {
                        try {
                            Callback.OnBrowseFieldTable( this );
                        } catch (Exception ex) {
                            Atlas.ShowErrorMessage("Unexpected error when browsing table", ex);
                        }
                    },
                    () => Callback?.CanBrowseFieldTable(this) ?? false
                );
            }
        }

        public bool CanAddRemove { get; set; }
    }
}
