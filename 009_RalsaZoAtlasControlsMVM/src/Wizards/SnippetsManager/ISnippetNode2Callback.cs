/*
 * Snippet node host: handles edit, share, move or copy and connection management, and says whether
 * snippet operations are enabled.
 */
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public interface ISnippetNode2Callback
    {
        void OnEditSnippet(SnippetNode snippet);
        void OnShareSnippet(SnippetNode snippet);
        void OnMoveCopySnippet(SnippetNode snippet);
        bool AreSnippetOperationsEnabled { get; }
        void OnManageSnippetConnection(SnippetNode snippet);
    }
}
