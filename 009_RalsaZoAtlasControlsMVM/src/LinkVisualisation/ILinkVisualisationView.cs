/*
 * View hook that tells the link visualisation to lay itself out automatically.
 */
namespace RalsaZo.Atlas.Controls.MVM.LinkVisualisation
{
	public interface ILinkVisualisationView
	{
		void AutoLayout();
	}
}
