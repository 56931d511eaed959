/*
 * Pairs a query source with the query read from it, so a caller can act on that source after
 * inspecting the query; both are fixed at construction.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Controls.MVM.DocumentProperties.CacheHub.ConvertToCache.Models
{
    public class FindQuerySourceResult
    {
        #region Public Constructors

        public FindQuerySourceResult(ClientQuerySourceBase querySource, ClientQuery query)
        {
            QuerySource = querySource;
            Query = query;
        }

        #endregion Public Constructors

        #region Public Properties

        public ClientQuerySourceBase QuerySource { get; }

        public ClientQuery Query { get; }

        #endregion Public Properties
    }
}
