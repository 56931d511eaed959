/*
 * Services for upload field nodes: application state, the controller, and handlers that add or
 * remove a field, browse the main table for it, or edit its properties.
 */
using RalsaZo.Atlas.Controls.MVM.Uploads.Inspectors;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.NewWizard
{
	public interface IUploadFieldNodeCallback
	{
		ApplicationState State { get; }
		IAtlasController Atlas { get; }
		void OnAddField(UploadFieldNode field);
		void OnRemoveField(UploadFieldNode field);
		void OnBrowseMainTable(UploadFieldNode field);
		void OnEditProperties(UploadFieldNode field);
	}
}
