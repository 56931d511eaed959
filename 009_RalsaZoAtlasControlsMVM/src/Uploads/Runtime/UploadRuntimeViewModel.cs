/*
 * Prepares the runtime upload screen. Load takes an upload query and builds its nodes: a field
 * node for every visible field of each upload template and, for update and find-replace uploads, a
 * filter node for every filter of each template's server query. The nodes get the Atlas
 * controller, which is taken from Callback. The run command builds a query from the loaded
 * UploadQuery and hands it to Callback.RunUploadAsync, so Load must run before the commands can do
 * anything. The static sample properties build a filled instance with a null callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using static RalsaZo.Atlas.Common.PCL.Constants;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Uploads.NewWizard;
using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.UploadField;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Runtime
{
    public class UploadRuntimeViewModel : ViewModelBase, IHelpSource
    {
        /// <summary>
        /// Filters and Fields are readonly and are only cleared and refilled by Load, so views
        /// bound to them stay attached across reloads.
        /// </summary>
        private readonly ObservableCollection<UploadRuntimeFilterNode> _filters = new ObservableCollection<UploadRuntimeFilterNode>();

        public UploadRuntimeViewModel(IUploadRuntimeCallback callback)
        {
            Callback = callback;
            // Atlas is null when the callback is null, as in the samples, so Help stays null
            // there.
            if (Atlas != null) Help = HelpViewModel.CreateFeatureHelp(Atlas, HelpFeatureCodes.Upload.Runtime);
        }

        public IUploadRuntimeCallback Callback { get; set; }

        public static UploadRuntimeViewModel SampleFieldsFilters
        {
            get
            {
                try
                {
                    var uploadDialog = CreateSample();
                    uploadDialog.IsShowFilters = true;
                    return uploadDialog;
                }
                catch (Exception x)
                {
                    // Rethrows as a plain Exception whose message is the whole text of the
                    // original, stack trace included; the original is not attached as the inner
                    // exception.
                    throw new Exception(x.ToString());
                }
            }
        }

        public static UploadRuntimeViewModel SampleFields
        {
            get
            {
                try
                {
                    var uploadDialog = CreateSample();
                    // For the sample's Update type, Load has already set IsShowFilters to true and
                    // filled Filters. Turning the flag off here hides the filters while Filters
                    // keeps its nodes.
                    uploadDialog.IsShowFilters = false;
                    return uploadDialog;
                }
                catch (Exception x)
                {
                    throw new Exception(x.ToString());
                }
            }
        }

        public static UploadRuntimeViewModel SampleNoFields
        {
            get
            {
                try
                {
                    var uploadDialog = CreateSample();
                    uploadDialog.Fields.Clear();
                    uploadDialog.Filters.Clear();
                    return uploadDialog;
                }
                catch (Exception x)
                {
                    throw new Exception(x.ToString());
                }
            }
        }

        private static UploadRuntimeViewModel CreateSample()
        {
            // The null callback leaves Atlas null, so the nodes built in Load get no controller.
            var uploadDialog = new UploadRuntimeViewModel(null)
            {
                BackCommand = new RelayCommand(() => { })
            };

            NewDataSource ds;
            List<FieldVM> fields;
            List<NewFilter> filters;
            // Fills ds, fields and filters with sample customer-table data through the out
            // parameters.
            FieldVM.CreateSampleCustTable(out ds, out fields, out filters);

            ServerQueryVM query = new ServerQueryVM(new Guid());

            foreach (var fieldVM in fields)
            {
                // Each field gets fresh upload properties so that instructions and a link show
                // beside it.
                fieldVM.UploadProperties = new UploadFieldProperties();
                fieldVM.UploadProperties.MetaData.Instructions = "Select the company name in your document";
                fieldVM.UploadProperties.MetaData.ExternalLink = Url.Support;
                fieldVM.UploadProperties.MetaData.ExternalLinkLabel = "Click for more information";
                query.SelectedFields.Add(fieldVM);
            }

            foreach (var filter in filters)
            {
                ds.AddFilter(filter);
            }

            query.AddDataSource(ds);

            var uploadQuery = new NewUploadQuery();
            var uploadQueryTemplate = new UploadQueryTemplate(query);
            uploadQuery.UploadTemplates.Add(uploadQueryTemplate);
            uploadQuery.Title = "Update AX Credit Limits";
            uploadQuery.MetaData.Instructions = "This upload will submit updated credit limits for selected customers into Microsoft Dynamics\r\n\r\nClick on the Run/Play button to upload";
            uploadQuery.MetaData.ExternalLink = Url.Support;
            uploadQuery.MetaData.ExternalLinkLabel = "Click for more information";
            uploadQuery.UploadType = UploadQueryType.Update;
            // The Update type makes Load show the filters.
            uploadDialog.Load(uploadQuery);

            return uploadDialog;
        }

        public RelayCommand BrowseExternalCommand
        {
            get
            {
                // A new command is created on every read of this property, and HasExternalLink
                // gates that instance.
                return new RelayCommand(() =>
                {
                    try
                    {
                        Process.Start(UploadQuery.MetaData.ExternalLink);
                    }
                    catch (Exception x)
                    {
                        Callback.Atlas.ShowErrorMessage("Failed to browse external link", x);
                    }
                }, () => HasExternalLink);
            }
        }

        public bool HasExternalLink
        {
            // False until a query is loaded. It has no setter, so Load raises its change
            // notification by hand.
            get { return UploadQuery != null && !string.IsNullOrWhiteSpace(UploadQuery.MetaData.ExternalLink); }
        }

        public RelayCommand BackCommand { get; set; }

        private NewUploadQuery _uploadQuery;

        public NewUploadQuery UploadQuery
        {
            get => _uploadQuery;
            set => Set(ref _uploadQuery, value);
        }

        public void Load(NewUploadQuery uploadQuery)
        {
            UploadQuery = uploadQuery;
            // Only Update and FindReplace uploads show filters. Any other upload type hides them,
            // and Load then adds no filter nodes.
            IsShowFilters = UploadQuery.UploadType == UploadQueryType.Update || UploadQuery.UploadType == UploadQueryType.FindReplace;

            // Clearing first makes a second Load replace the nodes from the previous query instead
            // of appending to them.
            Fields.Clear();
            Filters.Clear();

            foreach (var uploadTemplate in UploadQuery.UploadTemplates)
            {
                foreach (var fieldVM in uploadTemplate.UploadFields)
                {
                    var fieldItem = fieldVM;

                    // Fields whose style marks them invisible get no node, so the user cannot edit
                    // them on this screen.
                    if (fieldItem.StyleProperties.IsVisible)
                    {
                        // The lookup delegate runs later, when a value editor asks for a lookup.
                        // It reads Callback.Atlas at that moment and uses the connection name of
                        // the template the field came from.
                        var node = new UploadRuntimeFieldNode(fieldItem, Atlas, valueEditor =>
                        {
                            UploadValueEditor.LookupValue(Callback.Atlas, UploadQuery, fieldItem, valueEditor, uploadTemplate.ServerQueryVm.Connection.Name);
                        });
                        Fields.Add(node);
                    }
                }

                if (IsShowFilters)
                {
                    // Filters from all templates are appended into one list, in template order.
                    var filters = uploadTemplate.ServerQueryVm.GetFilters();
                    foreach (var filter in filters)
                    {
                        var node = new UploadRuntimeFilterNode(Atlas, filter, UploadQuery);
                        Filters.Add(node);
                    }
                }
            }

            // HasExternalLink and HasFields are computed, so they are raised by hand once the
            // query and collections are in place.
            RaisePropertyChanged(() => HasExternalLink);
            RaisePropertyChanged(() => HasFields);
        }

        private bool _IsShowFilters;

        /// <summary>
        /// Get/sets the IsShowFilters
        /// </summary>
        public bool IsShowFilters
        {
            get => _IsShowFilters;
            set => Set(ref _IsShowFilters, value);
        }

        public ObservableCollection<UploadRuntimeFilterNode> Filters
        {
            get { return _filters; }
        }

        private IAtlasController Atlas
        {
            get
            {
                // A null callback gives a null controller, and callers such as the constructor
                // check for that.
                if (Callback == null) return null;
                return Callback.Atlas;
            }
        }

        private readonly ObservableCollection<UploadRuntimeFieldNode> _fields = new ObservableCollection<UploadRuntimeFieldNode>();

        public ObservableCollection<UploadRuntimeFieldNode> Fields
        {
            get { return _fields; }
        }

        public bool HasFields
        {
            // True when there is at least one visible field node or one shown filter node.
            get { return Fields.Any() || Filters.Any(); }
        }

        public RelayCommand RunCommand
        {
            get
            {
                // The command does not observe the async lambda, so failures while building or
                // running the query are caught inside and shown through Atlas instead of escaping.
                return new RelayCommand(async () =>
                {
                    try
                    {
                        // The builder turns the editable NewUploadQuery into the query object that
                        // the callback runs.
                        var query = new NewUploadQueryBuilder(Atlas).BuildQuery(UploadQuery);

                        await Callback.RunUploadAsync(query);
                    }
                    catch (Exception x)
                    {
                        Atlas.ShowErrorMessage("Failed to run upload", x);
                    }
                }, () => NewUploadQueryBuilder.CanBuildUploadQuery(Atlas, UploadQuery));
            }
        }

        public HelpViewModel Help { get; set; }
    }
}
