/*
 * Lets view models close their window and pass an owner object for child windows.
 */
namespace RalsaZo.Atlas.Controls.MVM
{
	public interface IMainWindow
	{
		void CloseWindow();
		void SetWindowOwner(object childOwner);
	}
}
