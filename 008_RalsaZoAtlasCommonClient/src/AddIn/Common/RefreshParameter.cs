/*
 * Carries the queries and flags of one refresh. Sort reorders Queries through a
 * QueryDependencyGraph and returns the same instance for chaining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.Common
{
    public class RefreshParameter
    {
        /// <summary>
        /// Defaults to CancellationToken.None, so a refresh cannot be cancelled unless a token is
        /// set.
        /// </summary>
        public CancellationToken CancellationToken { get; set; } = CancellationToken.None;

        public RefreshParameter(IList<ClientQuery> queries, bool isContextualResolve, bool isForceRefresh)
        {
            Queries = queries;
            IsContextualResolve = isContextualResolve;
            IsForceRefresh = isForceRefresh;
        }

        public IList<ClientQuery> Queries { get; set; }

        public bool IsContextualResolve { get; set; }

        public bool IsForceRefresh { get; set; }

        public bool IsContinueOnError { get; set; }

        public RefreshParameter Sort(QueryDependencyGraph graph)
        {
            if (Queries != null)
            {
                // Queries becomes exactly what GetSortedQueries yields, and a null Queries skips
                // the graph entirely.
                graph.Load(Queries);
                var sortedQueries = graph.GetSortedQueries().ToList();
                Queries = sortedQueries;
            }

            return this;
        }

        /// <summary>
        /// Get or set the report callback of the status while refreshing.
        /// </summary>
        public Action<string> ReportStatus { get; set; }
    }
}
