namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables
{
    public enum ColumnVariableType
    {
        Column,
        Variable
    }
}
