/*
 * Fetch cardinality of a data source: one-to-one or one-to-many.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum DataSourceFetchMode
    {
        OneToOne,

        OneToMany
    }
}
