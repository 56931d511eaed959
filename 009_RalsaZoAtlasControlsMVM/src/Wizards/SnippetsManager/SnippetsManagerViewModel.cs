/*
 * Hosts the snippet manager's screens on one Navigation stack and is the callback target for every
 * child wizard and list it opens. Each screen change follows the same steps: build the child view
 * model with this object as its callback, clear forward history, push it and make it active. Child
 * screens report back through the interface methods, which save through IWorkspace.SaveSnippet
 * (often via the static SnippetOperations helpers) and then rebuild or pop the stack. The save
 * paths treat a folder whose name equals the workspace title as the workspace root and pass an
 * empty directory name for it.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.Exceptions;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.CommonClient.AddIn;
using RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.VerifyConnection;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;
using System;
using System.IO;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public class SnippetsManagerViewModel : ViewModelBase, ISnippetFolderGroupCallback, IImportSnippetWizardCallback, INavigation,
        ISnippetsDirectorySelectorCallback, ISnippetNode2Callback , IMoveCopySnippetWizardCallback , IViewModelDialog , ISaveSnippetWizardCallback
    {
        public IAtlasController Atlas { get; set; }
        /// <summary>
        /// Set by ShowDirectorySelector and read later by the import, move/copy and share flows, so
        /// those flows use whichever workspace the selector was last shown for.
        /// </summary>
        public IWorkspace Workspace { get; set; }
        
        public SnippetsManagerViewModel(IAtlasController atlas)
        {
            this.Atlas = atlas;
            // Holds the stack of screens; every flow in this class pushes onto and pops from this
            // one instance.
            this.Navigation = new RalsaZo.Atlas.Controls.MVM.Common.Navigation();
        }

        public void ShowDirectorySelector(IWorkspace workspace)
        {
            this.Workspace = workspace;
            // Need to show the snippets folder selector
            SnippetsDirectorySelectorViewModel selector = new SnippetsDirectorySelectorViewModel(this.Atlas, this, workspace);

            // Clearing forward history before the push leaves the new screen as the last entry;
            // the same clear, push and activate sequence is used for every screen below.
            this.Navigation.ClearForwardHistory();
            this.Navigation.Push(selector);
            this.Navigation.SetActive(selector, true);
        }

        public RalsaZo.Atlas.Controls.MVM.Common.Navigation Navigation { get; set; }

        public SnippetNode2 SelectedSnippet { get; set; }

        public RelayCommand LoadSnippetCommand
        {
            get
            {
                Action exec = () => { };
                Func<bool> can = () => { return false; };
                RelayCommand rc = new RelayCommand(exec, can);
                return rc;
            }
        }

        public static SnippetsManagerViewModel Sample
        {
            get
            {
                // Builds an instance with no controller and no workspace, then discards the
                // selector that was just pushed by clearing the stack and pushing the selector's
                // own Sample in its place.
                SnippetsManagerViewModel createNew = new SnippetsManagerViewModel(null);
                createNew.ShowDirectorySelector(null);


                createNew.Navigation.Clear();
                SnippetsDirectorySelectorViewModel folder;
                createNew.Navigation.Push(folder = SnippetsDirectorySelectorViewModel.Sample);
                createNew.Navigation.SetActive(folder, true);

                return createNew;
            }
        }

        public void OnImportSnippet()
        {
            // The import wizard shares this Navigation and reports back through OnImportCompleted
            // on this object.
            ImportSnippetWizard import = new ImportSnippetWizard(this.Atlas, this.Workspace, this.Navigation, this);
            import.ShowImport();
        }

        public void ShowSnippetsFolder(IWorkspace workspace, DirNode directory)
        {
            SnippetsListManagerViewModel lister = new SnippetsListManagerViewModel(this.Atlas, workspace, directory , this);

            // The lister's Back reuses the navigator's BackCommand, so leaving the list returns to
            // whatever screen was below it on the stack.
            lister.BackCommand = this.Navigation.BackCommand;

            this.Navigation.ClearForwardHistory();
            this.Navigation.Push(lister);
            this.Navigation.SetActive(lister, true);
        }



        void ISnippetNode2Callback.OnMoveCopySnippet(SnippetNode snippet)
        {
            // The wizard uses the Workspace stored by ShowDirectorySelector, not the snippet's own
            // workspace name, and reports back through OnMoveCompleted and
            // IMoveCopySnippetWizardCallback.SaveSnippet.
            MoveCopySnippetWizard wizard = new MoveCopySnippetWizard(this.Atlas, this.Workspace, snippet , this);

            this.Navigation.ClearForwardHistory();
            this.Navigation.Push(wizard);
            this.Navigation.SetActive(wizard, true);
        }



        public bool AreSnippetOperationsEnabled { get { return true; } }

        void ISnippetNode2Callback.OnManageSnippetConnection(SnippetNode snippet)
        {
            SnippetOperations.ManageSnippetConnections(this.Atlas, snippet);
        }

        void ISnippetNode2Callback.OnEditSnippet(SnippetNode snippet)
        {
            // The callback runs with the edited snippet, finds its workspace by a case-insensitive
            // title match and saves over the original title. Example: a snippet in workspace
            // 'Sales' whose DirectoryName is also 'Sales' sits in the root, so it is saved with an
            // empty directory name.
            var pm = new SnippetMetaDataContainerViewModel(Atlas, snippet.Snippet, (edited) =>
            {
                string workspaceName = snippet.Workspace;
                string dirName = snippet.DirectoryName;
                if (dirName.Equals(workspaceName))
                {
                    dirName = string.Empty;
                }
                var workspace = Atlas.Workspaces.Find(ws => ws.Title.Equals(workspaceName, StringComparison.InvariantCultureIgnoreCase));
                workspace.SaveSnippet(edited, dirName, snippet.Title, true);
            });

            pm.BackCommand = this.Navigation.BackCommand;
            this.Navigation.ClearForwardHistory();
            this.Navigation.Push(pm);
            this.Navigation.SetActive(pm, true);
        }

        void ISnippetNode2Callback.OnShareSnippet(SnippetNode snippet)
        {
            // When sharing finishes, the stack is rebuilt from the folder selector of the current
            // Workspace instead of returning to the list.
            ShareSnippetViewModel share = new ShareSnippetViewModel(this.Atlas, snippet, () => 
            {
                this.ShowDirectorySelector(this.Workspace);
            });
            share.BackCommand = this.Navigation.BackCommand;
            this.Navigation.ClearForwardHistory();
            this.Navigation.Push(share);
            this.Navigation.SetActive(share, true);
        }

        public void OnImportCompleted(IWorkspace workspace, ImportDirNode directory, RalsaZo.Atlas.Common.PCL.PresentationLayer.AtlasSnippet snippet,  string title)
        {
            // Saves first, then pushes the selector and a new list of the import's target folder,
            // so Back from that list lands on the selector.
            SnippetOperations.SaveSnippet(workspace, directory, snippet, title);
            
            this.ShowDirectorySelector(workspace);
            this.ShowSnippetsFolder(workspace, directory);
        }

        void IMoveCopySnippetWizardCallback.OnMoveCompleted()
        {
            // Pops the move/copy wizard, returning to the screen that opened it.
            this.Navigation.GoBack();
        }

        void IMoveCopySnippetWizardCallback.SaveSnippet(IWorkspace workspace, ImportDirNode directory, RalsaZo.Atlas.Common.PCL.PresentationLayer.AtlasSnippet snippet, string title)
        {
            SnippetOperations.SaveSnippet(workspace, directory, snippet, title);
        }

        /// <summary>
        /// Pushes the save wizard onto this manager's stack, then asks showPopup to display this
        /// manager as a wide modal pane. IsSaved is read after showPopup returns, so the result
        /// reflects the user's choice only if showPopup waits for the dialog to close.
        /// </summary>
        public bool ShowSave(string snippetTitle , AtlasSnippet snippet , Action<ShowDialogParameter> showPopup)
        {
            SaveSnippetWizard wizard = new SaveSnippetWizard(this.Atlas , snippet , this.Navigation , this, snippetTitle);
            wizard.ShowSave();

            showPopup.Invoke(ShowDialogParameter.CreateWidePaneModal(this).SetTitle("Save Snippet"));

            return wizard.IsSaved;
        }

        /// <summary>
        /// Reached when the save wizard finishes; a folder named like the workspace maps to the
        /// root, the snippet is written with overwrite set to true, and Close then raises
        /// CloseRequest.
        /// </summary>
        public void OnSaveCompleted(ImportSnippetContext context, AtlasSnippet snippet)
        {
            var dir = context.Directory;
            var workspace = context.Workspace;
            string dirName = dir.Name;
            string snipName = context.SnippetTitle;
            if (dir.Name.Equals(workspace.Title))
            {
                dirName = string.Empty;
            }
            workspace.SaveSnippet(snippet, dirName, snipName, true);

            Close();
        }

        public void ShowShare(string snippetTitle, AtlasSnippet snippet)
        {
            // Wraps an unsaved snippet in a SnippetNode built with a null first argument so the
            // share screen can take it; finishing the share closes the whole manager instead of
            // returning to a folder.
            SnippetNode node = new SnippetNode(null, snippet);
            node.Title = snippetTitle;
            ShareSnippetViewModel share = new ShareSnippetViewModel(this.Atlas, node, () =>
            {
                this.Close();
            });
            this.Navigation.ClearForwardHistory();
            this.Navigation.Push(share);
            this.Navigation.SetActive(share, true);
        }


        /// <summary>
        /// Raised by Close; Close does nothing when no handler is attached.
        /// </summary>
        public event Action CloseRequest;

        public void Close()
        {
            if (this.CloseRequest != null)
            {
                this.CloseRequest.Invoke();
            }
        }
    }

    /// <summary>
    /// Static save helpers that send every save through one private overload, after mapping the
    /// root folder name to an empty directory name.
    /// </summary>
    public static class SnippetOperations
    {
        public static void SaveSnippet(IWorkspace workspace, ImportDirNode directory, RalsaZo.Atlas.Common.PCL.PresentationLayer.AtlasSnippet snippet, string title)
        {
            // Example: in workspace 'Sales' the root entry is named 'Sales' and gives dirName '';
            // a folder 'Q1' stays 'Q1'. This comparison is case-sensitive, unlike the workspace
            // lookup in the overload below.
            string dirName = directory.Name;
            if (directory.Name.Equals(workspace.Title))
            {
                dirName = string.Empty;
            }
            SaveSnippet(workspace, snippet, title, dirName);
        }

        private static void SaveSnippet(IAtlasController atlas, SnippetNode snippetNode)
        {
            string dirName = snippetNode.DirectoryName;
            string title = snippetNode.Title;
            AtlasSnippet snippet = snippetNode.Snippet;

            // Resolves the workspace by case-insensitive title; when none matches, the thrown
            // exception carries the name, and ManageSnippetConnections catches it and shows it as
            // a save failure.
            var workspace = atlas.Workspaces.Find(ws => string.Equals(ws.Title, snippetNode.Workspace, StringComparison.InvariantCultureIgnoreCase));
            if (workspace == null)
            {
                throw new NullReferenceException("Snippet's workspace '" + snippetNode.Workspace + "' not found");
            }

            if (dirName.Equals(workspace.Title))
            {
                // If the same as the root, don't include it in the save parameters as the workspace itself
                // is automatically added into the query
                dirName = string.Empty;
            }
            SaveSnippet(workspace, snippet, title, dirName);
        }

        private static void SaveSnippet(IWorkspace workspace, AtlasSnippet snippet, string title, string dirName)
        {
            // Every save in SnippetOperations reaches this call and passes true as the last
            // argument.
            workspace.SaveSnippet(snippet, dirName, title, true);
        }

        /// <summary>
        /// Builds a connection check over all of the snippet's queries and always shows the dialog.
        /// After the user replaces connections, the snippet is saved back to its own workspace and
        /// folder, and a message lists each distinct old-to-new pair. Example: two queries that
        /// both remap 'A' to 'B' produce the single line 'A' = 'B'.
        /// </summary>
        public static void ManageSnippetConnections(IAtlasController atlas, SnippetNode snippetNode)
        {
            // Figure out which connections need to be mapped
            var vm = new VerifyConnectionViewModelHost(atlas).Create();
            var cp = new VerifyConnectionParameter(snippetNode.Snippet.Queries)
                        .OnNeedToFixConnection(verifyViewModel =>
                        {
                            atlas.ShowVerifyConnectionDialog(verifyViewModel, "Snippet Data Sources", "Manage the data sources in the snippet");
                        })
                         .OnConnectionsReplaced(replacements =>
                         {
                             // Failures, including an unknown workspace, are shown as an error
                             // message and do not leave the callback.
                             try
                             {
                                 SaveSnippet(atlas, snippetNode);
                                 var names = string.Join("\r\n", replacements.Select(con => "'" + con.OldName + "' = '" + con.NewName + "'").Distinct());
                                 string msg = "Data source(s) updated:\r\n" + names;
                                 atlas.View.ShowInfoMessage(msg);
                             }
                             catch (Exception ex)
                             {
                                 atlas.ShowErrorMessage("Failed to save snippet", ex);
                             }
                         })
                         .AlwaysShowDialog(true)
                         ;
            // Show the dialog if any connections are invalid
            vm.VerifyConnections(cp);
        }
    }
}
