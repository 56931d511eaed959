/*
 * A directory node asks its host to delete or select it.
 */
namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public interface IDirNodeCallback
    {
        void Delete(DirNode dirNode);
        void Select(DirNode dirNode);
    }
}
