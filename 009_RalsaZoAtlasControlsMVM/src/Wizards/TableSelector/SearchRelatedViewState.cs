/*
 * Which related-search view is shown: none, multiple, server or snippet.
 */
namespace RalsaZo.Atlas.Controls.MVM.Wizards.TableSelector
{
    public enum SearchRelatedViewState
    {
        None,
        Multiple,
        Server,
        Snippet,
    }
}
