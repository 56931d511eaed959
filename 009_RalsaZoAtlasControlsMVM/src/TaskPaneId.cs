/*
 * Identifies a task pane by one of three positions: left, right or bottom.
 */
namespace RalsaZo.Atlas.Controls.MVM
{
	public enum TaskPaneId
	{
		Left,
		Right,
		Bottom
	}
}
