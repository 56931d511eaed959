/*
 * Builds the tabbed properties dialog for a query from a structure view, an optional metadata
 * editor and a list of property editor tabs. The two static factories load the structure either
 * from one server query or from a client query, using its first server query for the main editor
 * and metadata, and then call the private constructor. The constructor adds the main refresh and
 * limit editor only when it has something editable, appends one editor per additional properties
 * object and picks the first visible tab. The nested Samples indexer builds designer instances
 * from option strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query.Presentation;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;


namespace RalsaZo.Atlas.Controls.MVM.QueryPropertiesEditor
{
    public class QueryPropertiesEditorContainerViewModel : ViewModelBase
    {
        private int _ActiveTabIndex;

        private QueryPropertiesEditorContainerViewModel(IAtlasController atlas, ServerQueryVM serverQueryMv, QueryStructureViewModel queryStructure, MetaDataEditorViewModel metadataEditor, IList<IQueryProperties> additionalProperties)
        {
            var queryProperties = serverQueryMv.Properties;
            Atlas = atlas;
            QueryStructure = queryStructure;
            MetaDataEditor = metadataEditor;

            // Balance and Table queries both use the Formula editor rules, Lookup uses the Lookup
            // rules, and every other type uses the general Query rules.
            var type = serverQueryMv.Type switch
            {
	            QueryPresentationType.Balance => QueryPropertiesEditorType.Formula,
	            QueryPresentationType.Table => QueryPropertiesEditorType.Formula,
	            QueryPresentationType.Lookup => QueryPropertiesEditorType.Lookup,
	            _ => QueryPropertiesEditorType.Query
            };

            var queryPropertiesEditor = new QueryPropertiesEditorViewModel(atlas, queryProperties, type);
            // An editor with no enabled option is left out, so a formula query whose state
            // supports neither manual nor document-open refresh adds no main tab here.
            if (queryPropertiesEditor.HasEditableOptions)
            {
                Properties.Add(queryPropertiesEditor);
            }

            // Each extra properties object must be a NewReportProperties or a
            // NewLookupQueryProperties, otherwise CreatePropertiesEditor throws and construction
            // fails.
            foreach (var properties in additionalProperties)
            {
                Properties.Add(CreatePropertiesEditor(atlas, properties));
            }

            // Index 0 when any property editor exists, otherwise 1 when a metadata editor exists,
            // otherwise 2; for example a formula query with no editable options, no metadata
            // support and no extras gets 2.
            ActiveTabIndex = PropertiesTabVisibility == Visibility.Visible ? 0 : MetaDataTabVisibility == Visibility.Visible ? 1 : 2;
        }

        public ObservableCollection<IQueryPropertiesEditorView> Properties { get; } = new ObservableCollection<IQueryPropertiesEditorView>();

        public MetaDataEditorViewModel MetaDataEditor { get; set; }

        public QueryStructureViewModel QueryStructure { get; set; }

        /// <summary>
        /// Computed from the collection on each read, with no change notification of its own.
        /// </summary>
        public Visibility PropertiesTabVisibility => !Properties.Any() ? Visibility.Collapsed : Visibility.Visible;

        public Visibility MetaDataTabVisibility => MetaDataEditor != null ? Visibility.Visible : Visibility.Collapsed;

        public int ActiveTabIndex
        {
	        get => _ActiveTabIndex;
	        set => Set(() => ActiveTabIndex, ref _ActiveTabIndex, value);
        }

        private IAtlasController Atlas { get; set; }

        public string DesignTimeStatus { get; set; }

        public static Samples Sample => new Samples();

        /// <summary>
        /// additionalProperties may be empty but not null, because the constructor enumerates it.
        /// </summary>
        public static QueryPropertiesEditorContainerViewModel CreateForQuery(IAtlasController atlas, ServerQueryVM serverQueryMv, IList<IQueryProperties> additionalProperties)
        {
            var queryStructure = new QueryStructureViewModel();
            queryStructure.LoadQueryViewModel(serverQueryMv);

            var metadataEditor = CreateMetadataEditor(atlas, serverQueryMv);

            return new QueryPropertiesEditorContainerViewModel(atlas, serverQueryMv, queryStructure, metadataEditor, additionalProperties);
        }

        public static QueryPropertiesEditorContainerViewModel CreateForClientQuery(IAtlasController atlas, ClientQueryVM clientQueryVm)
        {
            // Only the first server query drives the main editor and the metadata editor, and
            // First throws when the client query has none.
            var serverQueryViewModels = clientQueryVm.ServerQueryVms.First();
            var queryStructure = new QueryStructureViewModel();
            queryStructure.LoadClientQueryViewModel(clientQueryVm);

            var metadataEditor = CreateMetadataEditor(atlas, serverQueryViewModels);

            // The client query's own properties become the extra tabs, copied into an array when
            // the dialog is built.
            var otherProperties = clientQueryVm.GetProperties().ToArray();

            return new QueryPropertiesEditorContainerViewModel(atlas, serverQueryViewModels, queryStructure, metadataEditor, otherProperties);
        }

        private static MetaDataEditorViewModel CreateMetadataEditor(IAtlasController atlas, ServerQueryVM serverQueryMv)
        {
            // Non-formula queries always get a metadata editor, while formula queries get one only
            // when the state supports formula metadata options; null collapses the metadata tab.
            return !serverQueryMv.IsFormula || atlas.State.IsFormulaMetadataOptionsSupported
                ? new MetaDataEditorViewModel(atlas, serverQueryMv.Properties.MetaData)
                : null;
        }


        private static IQueryPropertiesEditorView CreatePropertiesEditor(IAtlasController atlas, IQueryProperties properties)
        {
            // The editor is picked by the runtime type of the properties object, and any other
            // type throws.
            return properties switch
            {
	            NewReportProperties properties1 => new NewReportPropertiesViewModel(properties1, atlas),
	            NewLookupQueryProperties lookupQueryProperties => new NewLookupQueryPropertiesEditorViewModel(lookupQueryProperties),
	            _ => throw new Exception("Unsupported queryVm properties")
            };
        }

        public class Samples
        {
            /// <summary>
            /// Options are split on underscores; each part that names an option enables it in the
            /// editor, and a following "(on)" also sets the matching property, so
            /// "Limit(on)_Manual" enables record limit and manual refresh, sets IsLimitRecord true
            /// and sets IsManualRefresh false.
            /// </summary>
            public QueryPropertiesEditorContainerViewModel this[string options]
            {
                get
                {
                    var checkList = options.Split('_').ToList();
                    // The flags below write into this same sample properties object, so the
                    // returned view model shows them.
                    var properties = QueryProperties.Sample;
                    var serverQueryMv = new ServerQueryVM(Guid.Empty);
                    serverQueryMv.Properties = properties;
                    var viewModel = CreateForQuery(null, serverQueryMv, new List<IQueryProperties>());
                    viewModel.DesignTimeStatus = "Designer options: Manual(true/false)_DocumentOpen_Limit";

                    // With a null controller the main editor has every option enabled, so it is
                    // always added and First finds it.
                    var editor = (QueryPropertiesEditorViewModel) viewModel.Properties.OfType<QueryPropertiesEditorViewModel>().First();

                    foreach (var check in checkList)
                    {

                        var matchLimit = Regex.Match(check, @"Limit(?<on>\(on\))?");
                        if (matchLimit.Success)
                        {
                            editor.IsRecordLimitEnabled = true;
                            properties.IsLimitRecord = matchLimit.Groups["on"].Success;
                        }

                        var matchManual = Regex.Match(check, @"Manual(?<on>\(on\))?");
                        if (matchManual.Success)
                        {
                            editor.IsManualRefreshEnabled = true;
                            properties.IsManualRefresh = matchManual.Groups["on"].Success;
                        }

                        var matchDocumentOpen = Regex.Match(check, @"DocumentOpen(?<on>\(on\))?");
                        if (matchDocumentOpen.Success)
                        {
                            editor.IsRefreshOnDocumentOpenEnabled = true;
                            properties.IsRefreshOnDocumentOpen = matchDocumentOpen.Groups["on"].Success;
                        }
                    }

                    return viewModel;
                }
            }
        }
    }
}
