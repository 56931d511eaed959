/*
 * Manages the calculation snippet attached to an upload field's UploadProperties. It shows the
 * snippet's title and a preview, lets the user pick a snippet through the callback, and can clear
 * it. A weak change subscription on the field refreshes the preview whenever
 * CalculationQuerySnippet is reported as changed. The pick and clear paths also refresh it
 * directly. UpdateEditor is the one place that reloads the preview and raises the derived
 * properties.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField
{
    public class EditReferenceQueryViewModel : ViewModelBase
    {
        private SnippetPreviewViewModel _preview;

        public EditReferenceQueryViewModel(IAtlasController atlas, FieldVM fieldVm, IEditReferenceQueryCallback callback)
        {
            Atlas = atlas;
            FieldVm = fieldVm;
            Callback = callback;
            if (fieldVm != null)
            {
                // PropertyChangedEventManager holds the handler weakly, so the field does not keep
                // this view model alive. It listens on fieldVm itself for notifications carrying
                // the CalculationQuerySnippet property name.
                PropertyChangedEventManager.AddHandler(fieldVm, OnRefQueryChanged, GetPropertyName(() => fieldVm.UploadProperties.CalculationQuerySnippet));
            }
            // Preview must exist before UpdateEditor runs, because UpdateEditor uses it without a
            // null check.
            Preview = new SnippetPreviewViewModel(Atlas);
            UpdateEditor();
        }

        private void OnRefQueryChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => HasCalculationQuery);
            UpdateEditor();
        }

        private void UpdateEditor()
        {
            // The preview is emptied first, so a removed snippet leaves no stale content behind.
            Preview.LoadSnippet(null);
            if (HasCalculationQuery)
            {
                var snippet = FieldVm.UploadProperties.CalculationQuerySnippet;
                Preview.LoadSnippet(SnippetNode.Create(snippet.LastFileName, snippet));
            }
            RaisePropertyChanged(() => CalculationQueryTitle);
            RaisePropertyChanged(() => HasCalculationQuery);
        }

        public string CalculationQueryTitle
        {
            get
            {
                // Empty when no snippet is attached. "(Untitled snippet)" when the snippet has no
                // LastFileName. Otherwise it is the file name without folder or extension; for
                // example, Totals.sql gives Totals.
                var title = string.Empty;
                if (HasCalculationQuery)
                {
                    title = "(Untitled snippet)";
                    var snippet = FieldVm.UploadProperties.CalculationQuerySnippet;
                    if (!string.IsNullOrEmpty(snippet.LastFileName))
                        title = Path.GetFileNameWithoutExtension(snippet.LastFileName);
                }
                return title;
            }
        }

        public bool HasCalculationQuery
        {
            // Requires UploadProperties to be non-null whenever FieldVm is set.
            get { return FieldVm != null && FieldVm.UploadProperties.CalculationQuerySnippet != null; }
        }

        public IAtlasController Atlas { get; set; }
        public FieldVM FieldVm { get; set; }
        public IEditReferenceQueryCallback Callback { get; set; }

        #region Data Sample

        /// <summary>
        /// A design-time instance over the second sample field, with fresh UploadProperties, a null
        /// controller and callback, and the sample preview replacing the one built in the
        /// constructor.
        /// </summary>
        public static EditReferenceQueryViewModel Sample
        {
            get
            {
                try
                {
                    NewDataSource ds;
                    System.Collections.Generic.List<FieldVM> fields;
                    System.Collections.Generic.List<NewFilter> filters;
                    FieldVM.CreateSamples(out ds, out fields, out filters);

                    var serf = new ServerQueryVM(Guid.Empty);
                    serf.AddDataSource(ds);
                    serf.AddField(fields.First());
                    ds.Filters.AddRange(filters);

                    var c = new ClientQueryVM();
                    c.ServerQueryVms.Add(serf);

                    var atlas = (IAtlasController)null;
                    var field = fields[1];
                    field.UploadProperties = new UploadFieldProperties();

                    var result = new EditReferenceQueryViewModel(atlas, field, null)
                    {
                        Preview = SnippetPreviewViewModel.Sample,
                    };
                    return result;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        #endregion Data Sample

        /// <summary>
        /// CalculationQuery Command
        /// </summary>
        public RelayCommand PickSnippetCommand
            => new RelayCommand(
             () =>
             {
                 try
                 {
                     // The callback calls OnSnippetSelected with the chosen snippet. A null
                     // callback is caught here and reported.
                     Callback.PickReferenceFieldSnippet(OnSnippetSelected);
                 }
                 catch (Exception ex)
                 {
                     Atlas.ShowErrorMessage("Failed to pick calculation queryVm snippet", ex);
                 }
             }
         );

        /// <summary>
        /// A null snippet keeps the existing one, but the editor is refreshed in either case.
        /// </summary>
        private void OnSnippetSelected(RalsaZo.Atlas.Common.PCL.PresentationLayer.AtlasSnippet snippet)
        {
            if (snippet != null)
            {
                FieldVm.UploadProperties.CalculationQuerySnippet = snippet;
            }
            UpdateEditor();
        }

        public SnippetPreviewViewModel Preview
        {
            get { return _preview; }
            set { Set(() => Preview, ref _preview, value); }
        }

        public RelayCommand ClearCalculationQueryCommand => new RelayCommand(
            () =>
            {
                try
                {
                    // Setting null makes HasCalculationQuery false, so UpdateEditor leaves the
                    // preview and the title empty.
                    FieldVm.UploadProperties.CalculationQuerySnippet = null;
                    UpdateEditor();
                }
                catch (Exception ex)
                {
                    Atlas.ShowErrorMessage("Failed to clear calculation query", ex);
                }
            });
    }
}
