/*
 * Field selector host: controller access and popup display.
 */
namespace RalsaZo.Atlas.Controls.MVM.Uploads.UploadFieldSelector
{
	public interface IUploadFieldSelectorCallback
	{
		IAtlasController Atlas { get; }
		void ShowPopup(ShowDialogParameter parameter);
	}
}
