/*
 * Notified after a snippet is deleted, duplicated under a file name, or renamed.
 */
namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public interface ISnippetNode2Events
    {
        void OnSnippetDeleted();
        void OnSnippetDuplicated(string duplicatedFileName);
        void OnSnippetRenamed();
    }
}
