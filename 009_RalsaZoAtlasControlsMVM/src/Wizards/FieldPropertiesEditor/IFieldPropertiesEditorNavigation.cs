/*
 * Moves a field-properties editor forward or back one step.
 */
namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor
{
    public interface IFieldPropertiesEditorNavigation
    {
        void Next();
        void Back();
    }
}
