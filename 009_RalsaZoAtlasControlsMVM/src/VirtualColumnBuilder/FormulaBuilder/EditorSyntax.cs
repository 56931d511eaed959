namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.FormulaBuilder
{
    public enum EditorSyntax
    {
        InnerTextFormat,
        ValueFormula,
        NestedValueFormula,
        RawFormula,
    }
}
