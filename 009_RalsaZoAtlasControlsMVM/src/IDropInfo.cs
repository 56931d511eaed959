/*
 * Where the host's document received a drop; made by the host, kept by the drag behaviour and handed
 * back to the host's GetDropRunner.
 */
namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IDropInfo
	{
	}
}
