/*
 * Metadata entity kinds: table, enum, extended data type and view.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum EntityType
    {
        Table,

        Enum,

        ExtendedDataType,

        View
    }
}
