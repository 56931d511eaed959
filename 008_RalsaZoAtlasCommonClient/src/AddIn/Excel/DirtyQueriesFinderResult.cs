/*
 * Bundles the dirty queries with the queries missing names; a null missing-names list becomes an
 * empty list, while the dirty list is stored as passed.
 */
using System.Collections.Generic;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel
{
    public class DirtyQueriesFinderResult
    {
        public DirtyQueriesFinderResult(IList<ClientQuery> dirtyQueries, List<ClientQuery> queriesWithMissingNames)
        {
            Result = dirtyQueries;
            QueriesWithMissingNames = queriesWithMissingNames ?? new List<ClientQuery>();
        }

        public IList<ClientQuery> Result { get; }

        public List<ClientQuery> QueriesWithMissingNames { get; }
    }
}
