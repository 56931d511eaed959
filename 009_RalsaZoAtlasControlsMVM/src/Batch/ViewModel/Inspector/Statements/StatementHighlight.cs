/*
 * Three highlight states for a statement: none, highlighted or error.
 */
namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements
{
	public enum StatementHighlight
	{
		None,
		Highlight,
		Error
	}
}
