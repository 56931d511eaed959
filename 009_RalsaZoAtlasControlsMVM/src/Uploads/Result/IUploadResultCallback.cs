/*
 * Lets upload result views show a popup dialog.
 */
namespace RalsaZo.Atlas.Controls.MVM.Uploads.Result
{
	public interface IUploadResultCallback
	{
		void ShowPopup(ShowDialogParameter dialog);
	}
}
