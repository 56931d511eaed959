/*
 * Runs a two-step save of a snippet to a workspace folder: first a location step, then a metadata
 * step. The location step also lists upload queries that read values from the snippet's client
 * query. Both steps share one ImportSnippetContext, which starts on the controller's current
 * workspace and the given title. Any dependent queries the user ticks replace all but the first
 * query in the snippet before the metadata step is built. When the metadata step completes, the
 * snippet is handed to the save callback if the title, workspace and folder are all set. ShowSave
 * starts the wizard.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;

using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    /// <summary>
    /// A wizard for saving a snippet, together with its dependent queries, to a workspace folder.
    /// </summary>
    public class SaveSnippetWizard : ViewModelBase, INavigation
    {
        private const string SnippetMetaDataTitle = "Snippet Metadata";
        private const string SaveSnippetTitle = "Save Snippet";

        /// <summary>
        /// Built around the snippet passed in, with the given title; the metadata step and the save
        /// callback both take its Snippet.
        /// </summary>
        private readonly SnippetNode _snippetNode;

        public SaveSnippetWizard(IAtlasController atlas, 
            AtlasSnippet snippet, 
            Navigation navigation, 
            ISaveSnippetWizardCallback callback,
            string snippetTitle
            ) : base()
        {
            this.Atlas = atlas;
            this.Snippet = snippet;
            this.Navigation = navigation;
            this.Callback = callback;
            this.Wizard = new Wizard();
            this._snippetNode = new SnippetNode(null, snippet)
            {
                Title = snippetTitle
            };
            // Without a controller, as in Sample, the context starts with no workspace.
            Context = new ImportSnippetContext() {
                Workspace = atlas?.CurrentWorkspace,
                SnippetTitle = snippetTitle
            };
            PropertyChangedEventManager.AddHandler(Context, OnSnippetExistStateChanged, GetPropertyName(() => Context.IsSnippetExists));
        }

        private void OnSnippetExistStateChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateWizardLabel();
        }

        /// <summary>
        /// The context object which encapsulates the content of the wizard
        /// </summary>
        private ImportSnippetContext Context
        {
            get;
            set;
        }

        private IAtlasController Atlas { get; set; }

        /// <summary>
        /// The snippet instance to save
        /// </summary>
        public AtlasSnippet Snippet { get; set; }

        private ISaveSnippetWizardCallback Callback { get; set; }

        private Wizard Wizard { get; set; }


        public Navigation Navigation { get; set; }

        /// <summary>
        /// Set in ShowSave and read when collecting dependent queries and when the location step
        /// completes, so ShowSave must run before either.
        /// </summary>
        private WorkspaceFolderSelectorViewModel SelectSaveLocation;

        /// <summary>
        /// The location step gets no Back command; the Wizard object, not this view model, is
        /// pushed onto the navigation and activated.
        /// </summary>
        public void ShowSave()
        {
            this.SelectSaveLocation = new WorkspaceFolderSelectorViewModel(this.Atlas, this.Navigation, this.Context, this.OnSelectLocationCompleted);
            // GetDependentQueries takes the preview command from SelectSaveLocation, so the
            // selector must be created first, as above.
            List<QueryNode> dependentQueries = this.GetDependentQueries();
            this.SelectSaveLocation.DependentQueries.AddRange(dependentQueries);
            WizardItem currentStep = new WizardItem(this.Wizard)
            {
                Title = SaveSnippetTitle,
                Content = this.SelectSaveLocation,
                NextCommand = this.SelectSaveLocation.NextCommand
            };

            this.Wizard.NumSteps = 2;
            this.Wizard.Items.Add(currentStep);
            this.Wizard.Active = currentStep;
            this.Navigation.ClearForwardHistory();
            this.Navigation.Push(this.Wizard);
            this.Navigation.SetActive(this.Wizard, true);
        }

        /// <summary>
        /// Only the first client query in the snippet is considered. For each upload query the
        /// controller returns, a node is added if any column of any of its templates has an upload
        /// value that refers to that client query's title.
        /// </summary>
        private List<QueryNode> GetDependentQueries()
        {
            var dependentQueries = new List<QueryNode>();

            // Collect all dependent queries - at the moment we hardcoded to upload queries
            // in the following way:
            // If a snippet contains a client query which uses other queries, this is defined
            // by the query columns. Queries used in a client query is not part of the table queries
            // and must be persisted separately. This also applies to Uploads.
            if(this.Snippet != null) {
                var clientQuery = this.Snippet.Queries.OfType<ClientQuery>().FirstOrDefault();
                if (clientQuery != null) {
                    foreach(var query in this.Atlas.GetUploadQueries()) {
                        // The pattern is "=" followed by the escaped title and an optional dot
                        // suffix, and it must match the whole value. Example: the title
                        // "Sales" matches "=Sales" and "=Sales.Amount". Null upload values
                        // count as empty strings; an empty or null title matches nothing.
                        if(!string.IsNullOrEmpty(clientQuery.ContentControlTitle) && query.UploadTemplates.SelectMany(
                            template => template.Columns.Where(
                                column => Regex.IsMatch(column.UploadValue ?? string.Empty, "^=" + Regex.Escape(clientQuery.ContentControlTitle ?? string.Empty) + @"(\..+)?$"))).Any()) {
                            var node = new QueryNode(query.Title, query, this.SelectSaveLocation.OnPreviewQueryCommand);
                            dependentQueries.Add(node);
                        }
                    }
                }
            }
            return dependentQueries;
        }

        private void OnSelectLocationCompleted(ImportSnippetContext context)
        {
            // Only ticked queries are used; if none are ticked, the snippet's queries stay as they
            // were.
            var selectedQueries = this.SelectSaveLocation.DependentQueries.Where(q => q.IsSelected).ToList();
            if (selectedQueries.Any()) {
                // Replace the queries inside the snippet with the selected dependent queries
                var queries = this.Snippet.Queries.Skip(1); // Skip first element, which is the main client query
                this.Snippet.Queries.RemoveRange(queries);
                this.Snippet.Queries.AddRange(selectedQueries.Select(q => q.Query));
            }
            ShowMetadata();
        }

        private WizardItem MetaDataStep { get; set; }

        private void ShowMetadata()
        {
            this.Wizard.ClearForwardHistory();
            // The metadata view works on _snippetNode.Snippet; its completion ignores the snippet
            // argument and goes on to OnMetaDataCompleted.
            var metaData = new SnippetMetaDataViewModel(this.Atlas, _snippetNode.Snippet, 
                 snippet => this.OnMetaDataCompleted());

            var nextStep = new WizardItem(this.Wizard)
            {
                Title = SnippetMetaDataTitle,
                Content = metaData,
                BackCommand = this.Wizard.PreviousItemCommand,
                NextCommand = metaData.NextCommand
            };

            this.MetaDataStep = nextStep;
            this.UpdateWizardLabel();

            this.Wizard.Items.Add(nextStep);
            this.Wizard.Active = nextStep;
        }

        /// <summary>
        /// Nothing happens before the metadata step exists. Example: a title already present in the
        /// chosen folder gives "Save and replace", otherwise the label is "Save".
        /// </summary>
        private void UpdateWizardLabel()
        {
            if (MetaDataStep != null) {
                MetaDataStep.NextLabel = this.Context.IsSnippetExists ? "Save and replace" : "Save";
            }
        }

        private void OnMetaDataCompleted()
        {
            try {

                // If the title is empty or the workspace or folder is missing, nothing is saved,
                // IsSaved stays unchanged and no message is shown.
                if (!string.IsNullOrEmpty(this.Context.SnippetTitle) && this.Context.Workspace != null && this.Context.Directory != null)
                {
                    // Persist the snippet
                    this.Callback.OnSaveCompleted(Context, _snippetNode.Snippet); // we can save it!
                    this.IsSaved = true;
                }
            }
            catch (Exception ex) {
                // Exceptions from the save callback are reported here instead of leaving the
                // wizard.
                Atlas.ShowErrorMessage("Failed to save snippet", ex);
            }
        }

        public static SaveSnippetWizard Sample
        {
            get
            {
                return new SaveSnippetWizard(null, null, null, null, string.Empty);
            }
        }

        public bool IsSaved
        {
            get;
            set;
        }
    }
}
