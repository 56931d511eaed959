/*
 * Exposes a read-write flag that opens or closes a popup view.
 */
namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IViewPopup
	{
		bool IsOpen { get; set; }
	}
}
