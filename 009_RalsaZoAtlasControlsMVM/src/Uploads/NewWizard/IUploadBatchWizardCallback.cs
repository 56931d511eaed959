/*
 * Wizard host for uploads and batches. It extends the snippets library callback with navigation,
 * completion handlers for an upload query or a batch task, and creation of a new batch from a
 * title.
 */
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.NewWizard
{
	public interface IUploadBatchWizardCallback : ISnippetsLibraryManagerCallback
	{
		Navigation Navigation { get; }
		void OnCompleted(UploadQuery query);
		void OnCompletedBatch(BatchTask batchTask);
		void CreateNewBatch(string title);
	}
}
