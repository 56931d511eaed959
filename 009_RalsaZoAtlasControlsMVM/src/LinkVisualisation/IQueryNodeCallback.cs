/*
 * Tells the owner that a query node should be edited.
 */
namespace RalsaZo.Atlas.Controls.MVM.LinkVisualisation
{
	public interface IQueryNodeCallback
	{
		void OnEdit(QueryNode node);
	}
}
