/*
 * Tells the owner when an upload query item is previewed or selected.
 */
namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders
{
	public interface IUploadQueryItemCallback
	{
		void OnPreviewQuery(UploadQueryItem query);
		void OnSelected(UploadQueryItem query);
	}
}
