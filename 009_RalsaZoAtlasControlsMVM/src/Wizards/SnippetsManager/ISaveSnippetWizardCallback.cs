/*
 * Save wizard host: adds to INavigation a completion call carrying the import context and the
 * saved snippet.
 */
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public interface ISaveSnippetWizardCallback : INavigation
    {
        void OnSaveCompleted(ImportSnippetContext context, AtlasSnippet snippet);
    }
}
