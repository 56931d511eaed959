/*
 * Drives the step where the user picks a workspace, a folder in it and a snippet title, writing
 * each choice straight into the shared ImportSnippetContext. Choosing a workspace rebuilds the
 * folder list and selects its first entry. That reloads the snippets already in the folder and
 * re-runs the title check, which ticks any existing snippet whose name matches the title and sets
 * Context.IsSnippetExists. Ticking an existing snippet copies its name into the title. NextCommand
 * is enabled only when a workspace, a folder and a valid title are set, and it passes the context
 * to the callback given at construction.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using GalaSoft.MvvmLight.Messaging;


namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public class WorkspaceFolderSelectorViewModel : ViewModelBase, IDataErrorInfo, IHelpSource
    {

        /// <summary>
        /// These collections are cleared and refilled but never replaced, so bindings to them stay
        /// attached.
        /// </summary>
        private readonly ObservableCollection<ImportDirNode> _folders = new ObservableCollection<ImportDirNode>();
        private readonly ObservableCollection<ExistingSnippetNode> _existingSnippets = new ObservableCollection<ExistingSnippetNode>();
        private readonly ObservableCollection<QueryNode> _dependentQueries = new ObservableCollection<QueryNode>();

        private WorkspaceViewModel _activeWorkspace;
        private ImportDirNode _selectedFolder;
        /// <summary>
        /// Created up front; OnPreviewQueryCommand only swaps its content and opens it.
        /// </summary>
        private PopupViewModel _snippetPreviewPopup = new PopupViewModel();

        public WorkspaceFolderSelectorViewModel( IAtlasController atlas, RalsaZo.Atlas.Controls.MVM.Common.Navigation navigation, ImportSnippetContext context, Action<ImportSnippetContext> nextCallback)
        {
            this.Atlas = atlas;
            this.Navigation = navigation;
            this.Context = context;
            this.NextCallback = nextCallback;

            
            // Without a controller, Workspaces stays null.
            if (Atlas != null)
            {
                this.Workspaces = this.Atlas.Workspaces.Select(ws => new WorkspaceViewModel(ws)).ToList();
            }

            // Setting ActiveWorkspace runs BuildSubFolders, so a context that arrives with a
            // workspace has its folders loaded and the root selected during construction; the
            // title match here is case-sensitive.
            if (this.Context.Workspace != null)
            {
                this.ActiveWorkspace = Workspaces.FirstOrDefault(ws => ws.Title.Equals(this.Context.Workspace.Title));
            }
            // Going through the setter raises the change notification and re-runs CheckExisting
            // against the folder contents loaded above.
            if (!string.IsNullOrEmpty(this.Context.SnippetTitle))
            {
                this.SnippetTitle = Context.SnippetTitle;
            }
        }

        private IAtlasController Atlas { get; set; }
        private RalsaZo.Atlas.Controls.MVM.Common.Navigation Navigation { get; set; }
        private ImportSnippetContext Context { get; set; }
        private Action<ImportSnippetContext> NextCallback { get; set; }
        

        /// <summary>
        /// Has no field of its own; reads and writes Context.SnippetTitle, so later steps see every
        /// edit.
        /// </summary>
        public string SnippetTitle
        {
            get { return Context.SnippetTitle; }
            set
            {
                Context.SnippetTitle = value;
                RaisePropertyChanged(() => SnippetTitle);

                CheckExisting();
            }
        }

        /// <summary>
        /// Case-insensitive, and it sets IsChecked on every node. Example: title 'report' with
        /// existing 'Report' and 'Sales' unticks 'Sales' and ticks 'Report', whose callback then
        /// replaces the title with 'Report'. An empty title leaves all ticks as they were and sets
        /// IsSnippetExists to false.
        /// </summary>
        private void CheckExisting()
        {
            bool isExist = false;
            if (!string.IsNullOrEmpty(SnippetTitle))
            {
                foreach (var existing in ExistingSnippets)
                {
                    if (existing.Title.Equals(SnippetTitle, StringComparison.InvariantCultureIgnoreCase))
                    {
                        isExist = true;
                        existing.IsChecked = true;
                    }
                    else
                    {
                        existing.IsChecked = false;
                    }
                }
            }
            Context.IsSnippetExists = isExist;
        }


        public WorkspaceViewModel ActiveWorkspace
        {
            get
            {
                return _activeWorkspace;
            }
            set
            {
                // Set returns true only when the value changes, so choosing the same workspace
                // again does not reload its folders.
                if (Set(() => ActiveWorkspace, ref _activeWorkspace, value))
                {
                    // Tell everyone who is listening which workspace we have chosen
                    Context.Workspace = value != null ? value.Workspace : null;
                    if (value != null)
                    {
                        BuildSubFolders();
                    }
                }
            }
        }

        private void BuildSubFolders()
        {
            WorkspaceViewModel activeWorkspace = this.ActiveWorkspace;
            // The list starts with the snippets directory itself, titled with the workspace name,
            // followed by its immediate subdirectories. Example: workspace 'Sales' with subfolders
            // 'Q1' and 'Q2' gives 'Sales', 'Q1', 'Q2'; the save code recognises the root by this
            // matching name.
            var dirs = activeWorkspace.Workspace.SnippetsDirectory.GetDirectories().Select(dir => new ImportDirNode(dir, dir.Name)).ToList();
            dirs.Insert(0, new ImportDirNode(activeWorkspace.Workspace.SnippetsDirectory, activeWorkspace.Title));
            this.Folders.Clear();
            this.Folders.AddRange(dirs);
            // The root entry was just inserted, so fst is never null, and selecting it loads the
            // root's snippets.
            var fst = dirs.FirstOrDefault();
            if( fst != null )
            {
                this.SelectedFolder = fst;
            }
        }


        /// <summary>
        /// Builds an instance with no controller, navigation or callback and fills it with fixed
        /// names; any exception is rethrown with its full text as the message.
        /// </summary>
        public static WorkspaceFolderSelectorViewModel Sample
        {
            get
            {
                try
                {
                    WorkspaceFolderSelectorViewModel createSample = new WorkspaceFolderSelectorViewModel(null, null, new ImportSnippetContext(),null);

                    createSample.Folders.AddRange(new string[] { "Production", "Sales", "Marketing" }.Select(name => new ImportDirNode(null, name)));

                    createSample.ExistingSnippets.AddRange(Enumerable.Range(0, 10).Select(i => "Snippet " + i).Select(name => new ExistingSnippetNode(name, null)));
                    createSample.DependentQueries.Add(new QueryNode("Upload Template 1", null , null));
                    createSample.DependentQueries.Add(new QueryNode("Upload Template 2", null , null));
                    createSample.DependentQueries.Add(new QueryNode("Upload Template 3", null , null));
                    return createSample;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }

        }
        public ObservableCollection<ImportDirNode> Folders { get { return _folders; } }
        public ImportDirNode SelectedFolder
        {
            get { return _selectedFolder; }
            set
            {
                // The context update and the snippet reload run even when the same folder is set
                // again.
                Set(() => SelectedFolder, ref _selectedFolder, value);
                this.Context.Directory = value;
                BuildExistingSnippets();
            }
        }

        private void BuildExistingSnippets()
        {
            ExistingSnippets.Clear();
            if (SelectedFolder != null)
            {
                // Existing names are file names without their extension, and each node's callback
                // is OnExistingSnippetSelected, so ticking one in the view fills in the title.
                var snippets = this.ActiveWorkspace.Workspace.GetSnippets(SelectedFolder.Dir, SelectedFolder.Name);
                this.ExistingSnippets.AddRange(
                    snippets
                        .Select(s => Path.GetFileNameWithoutExtension(s.FileName))
                        .Select(name => new ExistingSnippetNode(name , OnExistingSnippetSelected))
                   );
            }

            // Runs even with no folder selected; the list is then empty, so IsSnippetExists
            // becomes false.
            CheckExisting();
        }

        private void OnExistingSnippetSelected(ExistingSnippetNode existing)
        {
            // Unticks every other node by reference, so at most one stays ticked. Setting the
            // title then re-runs CheckExisting, which ticks the same node again without firing its
            // callback, because its value does not change.
            foreach (var other in ExistingSnippets.Where(item => !object.ReferenceEquals(item, existing)))
            {
                other.IsChecked = false;
            }
            this.SnippetTitle = existing.Title;
        }

        public ObservableCollection<ExistingSnippetNode> ExistingSnippets { get { return _existingSnippets; } }

        public List<WorkspaceViewModel> Workspaces { get; set; }

        /// <summary>
        /// Returns a new command object on each read.
        /// </summary>
        public RelayCommand NewFolderCommand { get { return new RelayCommand(OnCreateNewFolder); } }

        private void OnCreateNewFolder()
        {
            try
            {
                if (ActiveWorkspace != null)
                {
                    var navigation = Navigation;
                    var wizard = new NewSnippetFolderViewModel(newTitle =>
                    {
                        try
                        {
                            // Ignores an empty name or one that contains any invalid file-name
                            // character; the dialog then stays open.
                            if (!string.IsNullOrEmpty(newTitle) && newTitle.All(c => Path.GetInvalidFileNameChars().All(inv => newTitle.IndexOf(inv) < 0)))
                            {
                                // Creates the folder under the workspace's snippets directory,
                                // pops the dialog, then rebuilds the list so the new folder
                                // appears and the root is selected again.
                                ActiveWorkspace.Workspace.SnippetsDirectory.CreateSubdirectory(newTitle);

                                navigation.GoBack();
                                BuildSubFolders();
                            }
                        }
                        catch(Exception ex)
                        {
                            this.Atlas.ShowErrorMessage("Failed to create new folder", ex);
                        }
                    });
                    wizard.BackCommand = navigation.BackCommand;
                    navigation.ClearForwardHistory();
                    navigation.Push(wizard);
                    navigation.SetActive(wizard, true);
                }
            }
            catch (Exception ex)
            {
                this.Atlas.ShowErrorMessage("Failed to create new folder", ex);
            }
        }



        public bool IsValid
        {
            get
            {
                // Applies the same title rules as the IDataErrorInfo indexer, so a title the view
                // marks as an error also disables Next. A title that already exists still counts
                // as valid and is only flagged through Context.IsSnippetExists.
                return ActiveWorkspace != null && SelectedFolder != null && !string.IsNullOrEmpty(SnippetTitle) && string.IsNullOrEmpty(GetSnippetTitleErrors());
            }
        }

        public RelayCommand NextCommand
        {
            get
            {
                Action exec = () =>
                {
                    try
                    {
                        // The callback receives the same context object this step has been
                        // editing; any exception it throws is shown as an error message.
                        NextCallback.Invoke(Context);
                    }
                    catch (Exception ex)
                    {
                        this.Atlas.ShowErrorMessage("Unexpected error when selecting location to save snippet", ex);
                    }
                };
                Func<bool> can = () => { return this.IsValid; };
                var rc = new RelayCommand(exec, can);
                return rc;
            }
        }


        #region Snippet Queries

        public ObservableCollection<QueryNode> DependentQueries { get { return _dependentQueries; } }

        public void OnPreviewQueryCommand(QueryNode queryNode)
        {
            // Only upload queries open a preview; any other query type does nothing.
            var query = queryNode.Query as UploadQuery;
            if (query != null)
            {

                var preview = new Wizards.SnippetsLibrary.SnippetPreviewViewModel(this.Atlas);
                preview.LoadUploadQuery(query);

                this.SnippetPreviewPopup.Content = preview;
                this.SnippetPreviewPopup.IsOpen = true;
            }
        }
        public PopupViewModel SnippetPreviewPopup
        {
            get { return _snippetPreviewPopup; }
            set
            {
                Set(() => SnippetPreviewPopup, ref _snippetPreviewPopup, value);
            }
        }

        #endregion

        #region IDataErrorInfo Members

        public string this[string columnName]
        {
            get
            {
                // Only SnippetTitle is validated; null for any other property means no error, and
                // an empty string from GetSnippetTitleErrors also means valid.
                if (columnName.Equals(GetPropertyName(() => SnippetTitle)))
                {
                    return GetSnippetTitleErrors();
                }
                return null;
            }
        }

        private string GetSnippetTitleErrors()
        {
            string error = string.Empty;
            // Whitespace-only titles such as "   " pass IsValid's IsNullOrEmpty check, so this
            // rule is what rejects them.
            if (string.IsNullOrWhiteSpace(SnippetTitle))
            {
                error = "Snippet title cannot be empty";
            }
            else if (Path.GetInvalidFileNameChars().Any(c => SnippetTitle.Contains(c)))
            {
                error = "Snippet title contains invalid characters";
            }
            return error;
        }

        public string Error
        {
            get;
            private set;
        }

        #endregion

        public RalsaZo.Atlas.Controls.MVM.Common.HelpViewModel Help { get; set; }
    }
}
