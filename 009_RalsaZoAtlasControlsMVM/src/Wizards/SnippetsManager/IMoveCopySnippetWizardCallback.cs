/*
 * Move or copy wizard host: saves a snippet into a workspace directory under a title, and is told
 * when the move finishes.
 */
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public interface IMoveCopySnippetWizardCallback : INavigation
    {
        void SaveSnippet(IWorkspace workspace, ImportDirNode directory, AtlasSnippet snippet, string title);
        void OnMoveCompleted();
    }
}
