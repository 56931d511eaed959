/*
 * Pairs a browse-field-table request with a query asking whether that browse is possible.
 */
namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.DataField
{
    public interface IEditFieldNodeCallback
    {
        void OnBrowseFieldTable(EditFieldNode fieldNode);
        bool CanBrowseFieldTable(EditFieldNode fieldNode);
    }
}
