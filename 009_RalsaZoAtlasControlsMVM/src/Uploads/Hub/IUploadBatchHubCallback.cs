/*
 * Navigation from the upload and batch hub: open the inspector or the runtime screen for a batch
 * task or an upload query, or start a new upload or batch wizard.
 */
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Hub
{
	public interface IUploadBatchHubCallback
	{
		void ShowBatchInspector(BatchTask batchTask);
		void ShowBatchRuntime(BatchTask batchTask);
		void ShowUploadInspector(UploadQuery upload);
		void ShowUploadRuntime(UploadQuery upload);
		void ShowNewUploadWizard();
		void ShowNewBatchWizard();
	}
}
