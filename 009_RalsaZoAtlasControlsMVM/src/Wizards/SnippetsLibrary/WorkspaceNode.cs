/*
 * One workspace of the snippet library with its snippets grouped by folder, and the folder shown.
 */
using System;
using System.Collections.ObjectModel;
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary
{
    public class WorkspaceNode : WorkspaceViewModel
    {
        private SnippetFolderGroup _activeFolder;

        public WorkspaceNode(IWorkspace workspace) : base(workspace)
        {
        }

        public ObservableCollection<SnippetFolderGroup> Groups { get; } = new ObservableCollection<SnippetFolderGroup>();

        public SnippetFolderGroup ActiveFolder
        {
            get { return _activeFolder; }
            set { Set(() => ActiveFolder, ref _activeFolder, value); }
        }

        /// <summary>
        /// The controller hands out reloaded workspace objects, so the same folder on disk counts
        /// as the same workspace.
        /// </summary>
        public bool IsEqual(IWorkspace workspace)
        {
            if (workspace == null || Workspace == null) return false;
            if (ReferenceEquals(workspace, Workspace)) return true;
            return workspace.SnippetsDirectory != null && Workspace.SnippetsDirectory != null &&
                   string.Equals(workspace.SnippetsDirectory.FullName, Workspace.SnippetsDirectory.FullName,
                       StringComparison.OrdinalIgnoreCase);
        }
    }
}
