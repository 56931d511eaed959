/*
 * Data source kinds: table, view, query, cache, enum, inline data and more.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum DataSourceType
    {
        Table,

        View,

        Query,

        Cache,

        SYSTEMVIEW,

        Enum,

        Group,

        InlineData,

        ControlName,

        Local
    }
}
