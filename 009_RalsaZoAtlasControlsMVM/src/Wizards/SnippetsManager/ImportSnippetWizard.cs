/*
 * Runs a three-step import of a snippet file: browse for the file, choose the target workspace and
 * folder, then verify and map the snippet's data connections. Each step's completion callback
 * builds and activates the next step. All steps share one ImportSnippetContext holding the file,
 * workspace, folder, title and whether a snippet with that title already exists. The last step
 * hands the mapped snippet, with the context's workspace, folder and title, to the import
 * callback, which does the saving. ShowImport must be called first; it resets the wizard and
 * pushes it onto the navigation.
 */
using System.IO;
using System.ComponentModel;

using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Client.Shared;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    /// <summary>
    /// A wizard for importing a snippet file into a workspace folder and mapping its data sources.
    /// </summary>
    public class ImportSnippetWizard : ViewModelBase, 
        IMapSnippetDataSourcesCallback,
        IBrowseSnippetCallback, INavigation, IHelpSource
    {

        private const string BrowseSnippetTitle = "Import Snippet";

        private const string SelectLocationTitle = "Select Location";

        private const string MapDataSourcesTitle = "Map Data Sources";

        public ImportSnippetWizard(IAtlasController atlas, 
            CommonClient.IWorkspace workspace, 
            RalsaZo.Atlas.Controls.MVM.Common.Navigation navigation, 
            IImportSnippetWizardCallback callback)
        {
            this.Wizard = new Wizard();
            this.Atlas = atlas;
            this.Navigation = navigation;
            this.Callback = callback;
            this.Help = HelpViewModel.Empty;
            Context = new ImportSnippetContext() {Workspace = workspace};
            // A weak subscription to IsSnippetExists only, so the Import label on the mapping step
            // follows the user's changes to the target title or folder.
            PropertyChangedEventManager.AddHandler(Context, OnSnippetExistStateChanged, GetPropertyName(() => Context.IsSnippetExists));
        }

        private void OnSnippetExistStateChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateWizardStepNextLabels();
        }

        /// <summary>
        /// Has no effect before the mapping step has been built. Example: if the chosen folder
        /// already holds a snippet with the title, the label reads "Import and replace".
        /// </summary>
        private void UpdateWizardStepNextLabels()
        {
            if (MapWizardStep != null) {
                MapWizardStep.NextLabel = Context.IsSnippetExists ? "Import and replace" : "Import";
            }
        }

        /// <summary>
        /// The context object which encapuslates the content of the wizard
        /// </summary>
        private ImportSnippetContext Context
        {
            get;
            set;
        }

        private IAtlasController Atlas { get; set; }

        public RalsaZo.Atlas.Controls.MVM.Common.Navigation Navigation { get; set; }

        private IImportSnippetWizardCallback Callback { get; set; }

        public Wizard Wizard { get; set; }

        /// <summary>
        /// Design-time instance with three fixed steps and sample content; it is built with no
        /// controller, workspace or callback, so only display data is filled in.
        /// </summary>
        public static ImportSnippetWizard Sample {
            get {
                ImportSnippetWizard importSnippetWizard = new ImportSnippetWizard(null, null, new Navigation(), null);
                importSnippetWizard.Wizard.Items.Add(new WizardItem() { Title = BrowseSnippetTitle, Content = BrowseSnippetViewModel.Sample });
                importSnippetWizard.Wizard.Items.Add(new WizardItem() { Title = SelectLocationTitle, Content = WorkspaceFolderSelectorViewModel.Sample });
                importSnippetWizard.Wizard.Items.Add(new WizardItem() { Title = MapDataSourcesTitle, Content = MapSnippetDataSourcesViewModel.Sample });
                importSnippetWizard.Wizard.SetActive(importSnippetWizard.Wizard.Items[0], false);
                importSnippetWizard.Wizard.NumSteps = 3;
                return importSnippetWizard;
            }
        }

        /// <summary>
        /// Clears any earlier steps, so a repeat call restarts at the browse step; this view model,
        /// not the Wizard object, is pushed onto the navigation and made active.
        /// </summary>
        public void ShowImport()
        {
            BrowseSnippetViewModel browseSnippet =  new BrowseSnippetViewModel(this.Atlas, this);

            WizardItem currentStep = new WizardItem(Wizard)
            {
                Title = BrowseSnippetTitle,
                Content = browseSnippet,
                BackCommand = this.Navigation.BackCommand,
                NextCommand = browseSnippet.NextCommand
            };

            this.Wizard.Items.Clear();
            this.Wizard.NumSteps = 3;
            this.Wizard.Items.Add(currentStep);
            this.Wizard.Active = currentStep;
            this.Navigation.ClearForwardHistory();
            this.Navigation.Push(this);
            this.Navigation.Active = this;
        }

        /// <summary>
        /// The selector may return a different context object, so its values are copied into the
        /// wizard's own context before the snippet is loaded.
        /// </summary>
        private void OnSelectLocationCompleted(ImportSnippetContext context)
        {
            // update context
            Context.Workspace = context.Workspace;
            Context.Directory = context.Directory;
            Context.SnippetTitle = context.SnippetTitle;

            ShowMapDataSources();
        }

        private void ShowMapDataSources()
        {

            // The snippet is loaded from the chosen file through the target workspace each time
            // this step is built, so going back and forward again reads the file afresh.
            FileInfo file = this.Context.SnippetFile;
            AtlasSnippet snippet = this.Context.Workspace.LoadSnippet(file.FullName);
            SnippetNode snippetNode = SnippetNode.Create(file.FullName, snippet);

            MapSnippetDataSourcesViewModel mapDataSources =
                new MapSnippetDataSourcesViewModel(this.Atlas, this, snippetNode);

            WizardItem nextStep = new WizardItem(Wizard)
            {
                Title = MapDataSourcesTitle,
                Content = mapDataSources,
                BackCommand = this.Wizard.PreviousItemCommand,
                NextCommand = mapDataSources.NextCommand
            };

            this.MapWizardStep = nextStep;
            UpdateWizardStepNextLabels();

            this.Wizard.ClearForwardHistory();
            this.Wizard.Items.Add(nextStep);
            this.Wizard.Active = nextStep;
        }

        private WizardItem MapWizardStep { get; set; }

        /// <summary>
        /// The import callback receives the snippet as changed by the mapping step, together with
        /// the location held in the shared context.
        /// </summary>
        public void OnMapDataSourcesCompleted(AtlasSnippet snippet)
        {
            // save the snippet
            this.Callback.OnImportCompleted(this.Context.Workspace, this.Context.Directory, snippet, this.Context.SnippetTitle);
        }

        /// <summary>
        /// Setting SnippetFile also resets SnippetTitle to the file name without its extension, so
        /// the location step opens with that title.
        /// </summary>
        public void OnBrowseCompleted(FileInfo snippetFile)
        {
            // show the prompt for setting workspace and folder
            Context.SnippetFile = snippetFile;
            WorkspaceFolderSelectorViewModel wkspaceSelector = new WorkspaceFolderSelectorViewModel(this.Atlas, this.Navigation, this.Context, this.OnSelectLocationCompleted);
            wkspaceSelector.Help = HelpViewModel.CreateFeatureHelp(this.Atlas, HelpFeatureCodes.ImportSnippets.WorkspaceSelector);

            WizardItem nextStep = new WizardItem(Wizard)
            {
                Title = SelectLocationTitle,
                Content = wkspaceSelector,
                BackCommand = this.Wizard.PreviousItemCommand,
                NextCommand = wkspaceSelector.NextCommand
            };

            // On a first pass the mapping step does not exist yet, so this only refreshes the
            // label of a mapping step built on an earlier pass.
            UpdateWizardStepNextLabels();
            this.Wizard.ClearForwardHistory();
            this.Wizard.Items.Add(nextStep);
            this.Wizard.Active = nextStep;
        }


        public HelpViewModel Help
        {
            get;set;
        }
    }
}
