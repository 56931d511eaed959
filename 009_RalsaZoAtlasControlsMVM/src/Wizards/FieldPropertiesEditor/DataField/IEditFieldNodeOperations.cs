/*
 * Adds or removes a FieldVM on behalf of an edit field node.
 */
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;


namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.DataField
{
    public interface IEditFieldNodeOperations
    {
        void OnRemoveField(FieldVM fieldVm);
        void OnAddField(FieldVM info);
    }
}
