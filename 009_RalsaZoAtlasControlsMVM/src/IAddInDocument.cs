/*
 * Finds or creates a document's task panes by id and holds an untyped context object.
 */
using RalsaZo.Atlas.Contracts.Contract;

namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IAddInDocument
	{
		IAtlasTaskPane FindPane(TaskPaneId id);
		IAtlasTaskPane CreatePane(TaskPaneId id);

		object Context { get; set; }
	}
}
