namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Variables
{
    public enum TextOperator
    {
        Label,
        Value,
    }
}
