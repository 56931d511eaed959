/*
 * Adds or removes a NewFilter on behalf of an edit filter node.
 */
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;


namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.Filter
{
    public interface IEditFilterNodeOperations
    {
        void OnRemoveFilter(NewFilter filter);
        void OnAddFilter(NewFilter filter);
    }
}
