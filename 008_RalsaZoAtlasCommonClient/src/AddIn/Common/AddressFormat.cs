/*
 * Three address styles: raw, table and column, or relative column.
 */
namespace RalsaZo.Atlas.CommonClient.AddIn.Common
{
    public enum AddressFormat
    {
        Raw,
        TableAndColumn,
        RelativeColumn
    }
}
