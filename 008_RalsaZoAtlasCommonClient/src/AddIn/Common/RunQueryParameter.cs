/*
 * Describes one query run: the query, an optional previous query, and a cache mode fixed at
 * construction. IsRefreshing starts true; SetRefresh and SetInsert set it to true or false. Like
 * SetPreviousQuery, they return the same instance, so calls chain, for example new
 * RunQueryParameter(q, mode).SetInsert().SetPreviousQuery(old).
 */
using RalsaZo.Atlas.CommonClient.AddIn;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.Common
{
    public class RunQueryParameter
    {
        public RunQueryParameter(ClientQuery query, CacheRunMode cacheRunMode)
        {
            Query = query;
            CacheRunMode = cacheRunMode;
            IsRefreshing = true;
        }

        private RunQueryParameter SetIsRefreshing(bool isRefreshing)
        {
            IsRefreshing = isRefreshing;
            return this;
        }

        public RunQueryParameter SetRefresh()
        {
            return SetIsRefreshing(true);
        }

        public RunQueryParameter SetInsert()
        {
            return SetIsRefreshing(false);
        }

        public ClientQuery Query { get; set; }

        public bool IsRefreshing { get; set; }

        public RunQueryParameter SetPreviousQuery(ClientQuery query)
        {
            PreviousQuery = query;
            return this;
        }

        public ClientQuery PreviousQuery { get; set; }

        public CacheRunMode CacheRunMode { get; }
    }
}
