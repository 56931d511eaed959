/*
 * Returns the snippet after its data sources have been mapped.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public interface IMapSnippetDataSourcesCallback
    {
        void OnMapDataSourcesCompleted(AtlasSnippet snippet);
    }
}
