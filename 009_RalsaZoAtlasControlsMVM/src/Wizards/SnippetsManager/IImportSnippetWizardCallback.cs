/*
 * Import wizard host: adds to INavigation a completion call carrying the target workspace,
 * directory, imported snippet and its title.
 */
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.CommonClient;
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public interface IImportSnippetWizardCallback : INavigation
    {
        void OnImportCompleted(IWorkspace workspace, ImportDirNode directory, AtlasSnippet snippet, string title);
    }
}
