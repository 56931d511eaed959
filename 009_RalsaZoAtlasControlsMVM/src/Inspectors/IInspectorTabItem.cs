/*
 * Reports whether an inspector tab is currently visible.
 */
namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
	public interface IInspectorTabItem
	{
		bool IsVisible { get; }
	}
}
