/*
 * Join mode between data sources: inner join or outer join.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum DataSourceJoinMode
    {
        InnerJoin,

        OuterJoin
    }
}
