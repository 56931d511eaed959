/*
 * Marker for a record of one change inside a content (a table column moved, reformatted or grouped),
 * carried by ContainerContentChanged.
 */
namespace RalsaZo.Atlas.Controls.MVM.Projects.Messages
{
    public interface IContentChanged
    {
    }
}
