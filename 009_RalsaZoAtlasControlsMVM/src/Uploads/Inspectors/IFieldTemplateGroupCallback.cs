/*
 * Services for upload field template groups: the controller, add-more navigation, popups and field
 * actions. Browsing the main table takes only a FieldVM. Editing properties, removing a field and
 * adding one from add-more also name the template group the field belongs to.
 */
using RalsaZo.Atlas.Controls.MVM.Inspectors;
using RalsaZo.Atlas.Controls.MVM.Uploads.NewWizard;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Inspectors
{
	public interface IFieldTemplateGroupCallback
	{
		IAtlasController Atlas { get; }
		Common.Navigation AddMoreNavigation { get; }
		void OnBrowseMainTable(FieldVM fieldVm);
		void OnEditProperties(UploadFieldTemplateGroup template, UploadFieldNode field);
		void ShowPopup(ShowDialogParameter parameter);
		void RemoveField(UploadFieldTemplateGroup template, FieldVM fieldVm);
		void AddFieldFromAddMore(UploadFieldTemplateGroup template, FieldVM fieldVm);
	}
}
