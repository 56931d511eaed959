/*
 * Opens a wide modal dialog that edits a snippet's metadata, shares a snippet, or moves or copies
 * it to another place. All three operations share the same sequence. First they clear the one
 * shared Navigation. Then they push a single pane, activate it, and show the popup with the shared
 * DialogParameters under a new title. When a pane finishes, its callback calls Close, which closes
 * through that same parameter object. The move/copy wizard reports back through this object's
 * IMoveCopySnippetWizardCallback members. Those members hand the saving to SnippetOperations and
 * close the dialog when the move ends.
 */
using System;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager;

// ReSharper disable once CheckNamespace
namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary
{
    public class SnippetOperationDialogPanes : ViewModelBase, ISnippetNode2Callback, IMoveCopySnippetWizardCallback, INavigation
    {
        /// <summary>
        /// This is one pane stack for every dialog this object opens, so only one snippet dialog
        /// can be showing its panes at a time.
        /// </summary>
        private readonly Navigation _navigation;
        public Navigation Navigation => _navigation;
        public IAtlasController Atlas { get; set; }
        public Action<ShowDialogParameter> ShowPopup { get; set; }

        private ShowDialogParameter DialogParameters { get; set; }
        public Action SnippetsChangedAction { get; set; }

        public SnippetOperationDialogPanes(IAtlasController atlas, Action<ShowDialogParameter> showPopup)
        {
            Atlas = atlas;
            ShowPopup = showPopup;
            _navigation = new Navigation();
            // The parameters are built once around the navigation and reused for every dialog.
            // SetTitle is applied to this same object, and Close acts on it too.
            DialogParameters = ShowDialogParameter.CreateWidePaneModal(Navigation);
        }

        public void OnEditSnippet(SnippetNode snippet)
        {
            // Clearing first keeps panes left over from an earlier dialog out of the stack, so
            // Back cannot go to them.
            Navigation.Clear();
            var pane = new SnippetMetaDataContainerViewModel(Atlas, snippet.Snippet, (AtlasSnippet edited) =>
            {
                try
                {
                    var workspaceName = snippet.Workspace;
                    var dir = snippet.DirectoryName;

                    //Workaround to reset directory
                    if (dir.Equals(workspaceName))
                        dir = string.Empty;

                    // The snippet is saved into the workspace whose title matches the snippet's
                    // workspace, ignoring case. It goes into dir, which is emptied above when it
                    // equals the workspace name. The snippet's existing title is passed along. Any
                    // exception from the lookup or the save is shown by the catch below.
                    Atlas.Workspaces.Find(ws => ws.Title.Equals(workspaceName, StringComparison.InvariantCultureIgnoreCase)).SaveSnippet(edited, dir, snippet.Title, true);
                    // The dialog closes before SnippetsChangedAction runs, and that action is
                    // optional.
                    Close();
                    if (SnippetsChangedAction != null)
                    {
                        SnippetsChangedAction.Invoke();
                    }
                }
                catch (Exception ex)
                {
                    Atlas.ShowErrorMessage("Unexpected exception when editing snippet", ex);
                }
            })
            {
                BackCommand = Navigation.BackCommand
            };
            Navigation.Push(pane);
            Navigation.SetActive(pane, true);

            ShowPopup(DialogParameters.SetTitle("Snippet Metadata"));
        }

        public void OnShareSnippet(SnippetNode snippet)
        {
            Navigation.Clear();
            var pane = new ShareSnippetViewModel(Atlas, snippet, () =>
            {
                Close();
            })
            {
                BackCommand = Navigation.BackCommand
            };
            Navigation.Push(pane);
            Navigation.SetActive(pane, true);

            ShowPopup(DialogParameters.SetTitle("Share Snippet"));
        }

        private void Close()
        {
            DialogParameters.Close();
        }

        public void OnMoveCopySnippet(SnippetNode snippet)
        {
            Navigation.Clear();
            // The wizard starts from the controller's current workspace, not the snippet's
            // workspace, and gets this object as its callback.
            var pane = new MoveCopySnippetWizard(Atlas, Atlas.CurrentWorkspace, snippet, this);

            Navigation.Push(pane);
            Navigation.SetActive(pane, true);

            ShowPopup(DialogParameters.SetTitle("Move/Copy Snippet"));
        }

        public bool AreSnippetOperationsEnabled { get; set; }

        void ISnippetNode2Callback.OnManageSnippetConnection(SnippetNode snippet)
        {
            SnippetOperations.ManageSnippetConnections(Atlas, snippet);
        }

        void IMoveCopySnippetWizardCallback.SaveSnippet(IWorkspace workspace, ImportDirNode directory, AtlasSnippet snippet, string title)
        {
            SnippetOperations.SaveSnippet(workspace, directory, snippet, title);
        }

        /// <summary>
        /// The wizard calls this when the move or copy is done, and it closes the shared dialog.
        /// </summary>
        public void OnMoveCompleted()
        {
            Close();
        }
    }
}
