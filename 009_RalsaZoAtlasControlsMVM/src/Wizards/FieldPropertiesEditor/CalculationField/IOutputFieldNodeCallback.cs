/*
 * Reports a change of the selected OutputFieldNode to the host.
 */
namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.CalculationField
{
    public interface IOutputFieldNodeCallback
    {
        void OnSelectionChanged(OutputFieldNode field);
    }
}
