/*
 * Reports the chosen title and kind when a new upload or batch is picked.
 */
namespace RalsaZo.Atlas.Controls.MVM.Uploads.NewOptions
{
	public interface INewUploadBatchOptionsCallback
	{
		void OnSelectNew(string title, NewUploadType newUploadType);
	}

	public enum NewUploadType
	{
		Append,
		Update,
		FindReplace,
		Journal,
		Batch
	}
}
