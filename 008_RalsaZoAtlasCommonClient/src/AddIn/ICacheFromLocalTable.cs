using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn
{
    /// <summary>
    /// Auto, a full rebuild, or an incremental update of the cache.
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
