namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor.StyleField
{
    public enum FieldStyleType
    {
        ReportColumn,
        ReportGroup,
        Chart,
        MatrixSide,
        MatrixTop,
        MatrixValue,
        Lookup,
    }
}
