/*
 * Backs one visible upload field. It builds a value editor for each upload value of the field, and
 * gives every editor this node's cell-picking routine and the lookup delegate from the runtime
 * view model. It also offers the field's external link.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Runtime
{
    public class UploadRuntimeFieldNode : ViewModelBase
    {
        /// <summary>
        /// Filled once in the constructor; nothing else here changes it.
        /// </summary>
        private readonly List<UploadValueEditor> _values = new List<UploadValueEditor>();

        public UploadRuntimeFieldNode(FieldVM fieldVm, IAtlasController atlas, Action<UploadValueEditor> onLookup)
        {
            FieldVm = fieldVm;
            Atlas = atlas;

            foreach (var uploadValueVm in FieldVm.UploadProperties.Values)
            {
                // Each editor gets OnPick for picking cells and onLookup for looking up values.
                // OnPick uses the Atlas held by this node.
                Values.Add(new UploadValueEditor(FieldVm, uploadValueVm, atlas, OnPick, onLookup));
            }
        }

        public FieldVM FieldVm { get; set; }

        public IAtlasController Atlas { get; set; }

        public List<UploadValueEditor> Values
        {
            get { return _values; }
        }

        public RelayCommand BrowseExternalCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        Process.Start(FieldVm.UploadProperties.MetaData.ExternalLink);
                    }
                    catch (Exception x)
                    {
                        Atlas.ShowErrorMessage("Failed to browse external link", x);
                    }
                }, () => !string.IsNullOrEmpty(FieldVm.UploadProperties.MetaData.ExternalLink));
            }
        }

        private void OnPick(string title, bool absoluteReference, Action<string> pickcallback)
        {
            // The picked address is passed on even when it is null or empty, so the editor's
            // callback decides how to handle that.
            string address = Atlas.Core.PickRange(title, absoluteReference);
            pickcallback(address);
        }
    }
}
