/*
 * Hands the snippet file chosen by a browse back to the host.
 */
using System.IO;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public interface IBrowseSnippetCallback
    {
        void OnBrowseCompleted(FileInfo snippetFile);
    }
}
