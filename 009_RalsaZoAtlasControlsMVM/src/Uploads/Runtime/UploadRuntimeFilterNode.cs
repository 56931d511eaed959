/*
 * Backs one filter row of the runtime upload screen. The user sets the filter's criteria either by
 * picking cells in the document through the Atlas core or from a lookup popup, whose view model
 * and visibility the view binds to.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.FieldLookup;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Runtime
{
    public class UploadRuntimeFilterNode : ViewModelBase
    {
        public IAtlasController Atlas { get; set; }
        public NewFilter Filter { get; set; }
        public NewUploadQuery UploadQuery { get; set; }

        private FieldLookupViewModel _lookupPopupViewModel;
        private bool _isLookupPopupVisible;

        public UploadRuntimeFilterNode(IAtlasController atlas, NewFilter filter, NewUploadQuery uploadQuery)
        {
            Atlas = atlas;
            Filter = filter;
            UploadQuery = uploadQuery;
        }

        public RelayCommand LookupCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // Each click makes a new lookup view model, with an empty string as the
                        // second argument. It replaces any earlier popup model.
                        var vm = FieldLookupViewModel.CreateForFilter(Atlas, string.Empty, Filter);
                        LookupPopupViewModel = vm;
                        // Visibility is set after the model, so the popup opens already bound to
                        // the new lookup.
                        IsLookupPopupVisible = true;
                    }
                    catch (Exception x)
                    {
                        Atlas.ShowErrorMessage("Failed to lookup field", x);
                    }
                });
            }
        }

        public RelayCommand PickCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // The filter label becomes the pick prompt. True goes in the same argument
                        // position where the field node's OnPick passes its absoluteReference
                        // flag.
                        var newCriteria = Atlas.Core.PickRange(Filter.Label, true);
                        // A null or empty pick leaves the existing criteria unchanged.
                        if (!string.IsNullOrEmpty(newCriteria))
                        {
                            Filter.Criteria = newCriteria;
                        }
                    }
                    catch (Exception x)
                    {
                        Atlas.ShowErrorMessage("Failed to pick value", x);
                    }
                });
            }
        }

        public FieldLookupViewModel LookupPopupViewModel
        {
            get => _lookupPopupViewModel;
            set => Set(ref _lookupPopupViewModel, value);
        }

        public bool IsLookupPopupVisible
        {
            get => _isLookupPopupVisible;
            set => Set(ref _isLookupPopupVisible, value);
        }
    }
}
