/*
 * Receives a parameterless Update notification.
 */
namespace RalsaZo.Atlas.Controls.MVM.Panes
{
	public interface IUpdateListener
	{
		void Update();
	}
}
