/*
 * Holds one value of an uploaded field and offers two ways to fill it: picking through a delegate
 * supplied by the owner, or a single-select lookup popup. The lookup command hands itself to the
 * owner's action, and that action is expected to call the static LookupValue with the query
 * context. LookupValue shows the popup through LookupPopupViewModel and IsLookupPopupVisible;
 * choosing an entry writes the value and hides the popup again.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.FieldLookup;
using System;
using RalsaZo.Atlas.Controls.MVM.Uploads;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField
{
    public class UploadValueEditor : ViewModelBase
    {
        #region Public Properties
        public FieldVM FieldVm { get; set; }

        public UploadValueViewModel Value { get; set; }

        private IAtlasController Atlas { get; set; }

        private PickValueDelegate PickAction { get; set; }

        private Action<UploadValueEditor> LookupAction { get; set; }
        #endregion

        public UploadValueEditor(FieldVM fieldVm, UploadValueViewModel value, IAtlasController atlas, PickValueDelegate pickAction, Action<UploadValueEditor> lookupAction)
        {
            this.FieldVm = fieldVm;
            this.Value = value;
            this.Atlas = atlas;
            this.PickAction = pickAction;
            this.LookupAction = lookupAction;
        }

        /// <summary>
        /// A new command is created on each read; any exception from the owner's lookup action is
        /// reported through the controller instead of propagating.
        /// </summary>
        public RelayCommand LookupCommand
        {
            get
            {
                return
                    new RelayCommand(
                        () =>
                        {
                            try
                            {
                                LookupAction(this);
                            }
                            catch (Exception ex)
                            {
                                this.Atlas.ShowErrorMessage("Failed to lookup field", ex);
                            }
                        });
            }
        }

        /// <summary>
        /// Number-sequence fields are looked up in a fixed table and key instead of the field's own
        /// data source and name. Every other field is looked up by its data source name and field
        /// name.
        /// </summary>
        public static void LookupValue(IAtlasController atlas, NewUploadQuery uploadQuery, FieldVM fieldVm, UploadValueEditor valueEditor, string connectionName)
        {
            var field = fieldVm as FieldVM;
            string dataSource, primaryKey;
            if (fieldVm.UploadProperties.IsNumberSequence) {
                dataSource = "NumberSequenceTable";
                primaryKey = "NumberSequence";
            } else {
                dataSource = field.DataSource.Name;
                primaryKey = field.Name;
            }
            var vm = new FieldLookupViewModel(atlas, string.Empty, connectionName, dataSource, primaryKey, value =>
            {
                valueEditor.Value.Value = value;
                valueEditor.IsLookupPopupVisible = false;
            })
            { IsSingleSelect = true };

            // Initialized with the current value before the popup is assigned and shown, so it
            // opens at that value.
            vm.Initialize(valueEditor.Value.Value);
            valueEditor.LookupPopupViewModel = vm;
            valueEditor.IsLookupPopupVisible = true;
        }

        public RelayCommand PickCommand
        {
            get
            {
                return
                    new RelayCommand(
                        () =>
                        {
                            try
                            {
                                // Passes the field's display label and true to the owner's
                                // delegate. A null result leaves the existing value unchanged.
                                PickAction(FieldVm.DisplayLabel, true, (value =>
                                {
                                    if (value != null)
                                    {
                                        Value.Value = value;
                                    }
                                }));
                            }
                            catch (Exception ex)
                            {
                                this.Atlas.ShowErrorMessage("Failed to pick value", ex);
                            }
                        });
            }
        }

        private FieldLookupViewModel _lookupPopupViewModel;
        public FieldLookupViewModel LookupPopupViewModel
        {
            get
            {
                return _lookupPopupViewModel;
            }
            set
            {
                Set(() => LookupPopupViewModel, ref _lookupPopupViewModel, value);
            }
        }

        private bool _isLookupPopupVisible;
        public bool IsLookupPopupVisible
        {
            get
            {
                return _isLookupPopupVisible;
            }
            set
            {
                Set(() => IsLookupPopupVisible, ref _isLookupPopupVisible, value);
            }
        }
    }
}
