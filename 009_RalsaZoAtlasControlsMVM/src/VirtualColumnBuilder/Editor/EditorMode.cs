/*
 * Seven editor modes, from plain value and text to balance, percentage and rank.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Editor
{
	public enum EditorMode
	{
		Value,
		Text,
		Link,
		Balance,
		Percentage,
		ManagedColumn,
		Rank
	}
}
