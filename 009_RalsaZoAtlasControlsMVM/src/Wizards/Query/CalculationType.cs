using RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.StyleField;
namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    public enum CalculationType
    {
        Calculation,
        Managed,
        RunningBalance,
        Percentage,
        Ranking,
    }
}
