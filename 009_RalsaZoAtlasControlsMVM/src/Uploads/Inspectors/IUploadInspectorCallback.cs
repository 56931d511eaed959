/*
 * Upload inspector host: the controller, popups, and two save entry points for an UploadQuery,
 * SaveAndRun and SaveAndReturn.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Inspectors
{
	public interface IUploadInspectorCallback
	{
		IAtlasController Atlas { get; }
		void ShowPopup(ShowDialogParameter dialogParameter);
		void OnSaveAndRun(UploadQuery uploadQuery);
		void OnSaveAndReturn(UploadQuery uploadQuery);
	}
}
