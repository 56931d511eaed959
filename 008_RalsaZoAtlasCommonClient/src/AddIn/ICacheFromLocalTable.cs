using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn
{
    /// <summary>
    /// Auto, a full rebuild, or an incremental update of the cache; Insert for a query being
    /// inserted, Skip to leave the cache as it is.
    /// </summary>
    public enum CacheRunMode { Auto, Rebuild, Increment, Insert, Skip }

    public interface ICacheFromLocalTable
    {
        LocalTableData GetLocalTableData(
            string tableName,
            Entity entity);

        /// <summary>
        /// Makes a query that fills the cache from the local table.
        /// </summary>
        ClientQuery CreateCacheQueryFromLocalTable();

        Entity GetLocalTableEntity(string tableName);
    }
}
