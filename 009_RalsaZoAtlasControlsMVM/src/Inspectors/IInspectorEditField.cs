/*
 * Starts field editing from a single InspectorEditFieldParameter.
 */
namespace RalsaZo.Atlas.Controls.MVM.Inspectors
{
	public interface IInspectorEditField
	{
		void EditField(InspectorEditFieldParameter parameter);
	}
}
