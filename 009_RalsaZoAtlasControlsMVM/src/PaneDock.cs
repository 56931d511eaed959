/*
 * Enumerates the three dock positions for a pane: left, right and bottom.
 */
namespace RalsaZo.Atlas.Controls.MVM
{
	public enum PaneDock
	{
		Left,
		Right,
		Bottom
	}
}
