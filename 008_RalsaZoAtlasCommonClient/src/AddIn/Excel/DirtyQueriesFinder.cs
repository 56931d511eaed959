/*
 * Finds which queries in the active workbook need refreshing. Find builds a new string dependency
 * graph on each call. GetQueriesWithModifiedFilterValues then walks each query's details: it adds
 * an edge for each declared dependency and for each named filter reference, and resolves each
 * filter's control against that query's table range. Queries whose resolved text differs from the
 * filter's stored last value become the starting ids. Find asks the graph for the nodes depending
 * on those ids and maps each id back to a query through the host, skipping ids the host cannot
 * find.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Office;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.CommonClient.AddIn.Excel.ControlResolver;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel
{
    public class DirtyQueriesFinder : IDisposable
    {
        public DirtyQueriesFinder(IDirtyQueriesFinderHost host)
        {
            Host = host;
        }

        private IDirtyQueriesFinderHost Host { get; }
        /// <summary>
        /// Replaced with a new graph at the start of each Find, so edges from an earlier call never
        /// carry over.
        /// </summary>
        private Graph<string> Graph { get; set; }

        private IExcelControlResolverHost CreateResolverHost()
        {
            return Host.CreateResolverHost();
        }

        public DirtyQueriesFinderResult Find()
        {
            IList<ClientQuery> result;
            var queriesWithMissingNames = new List<ClientQuery>();

            var resolverHost = CreateResolverHost();

            Graph = new Graph<string>();

            // Without an active workbook nothing is scanned and the dirty list is empty.
            if (!Host.HasActiveWorkbook)
            {
                result = new List<ClientQuery>();
            }
            else
            {
                var queriesWithModifiedFilterValues = GetQueriesWithModifiedFilterValues(resolverHost, Graph);

                var startingIds = new List<string>();
                foreach (var queryDetail in queriesWithModifiedFilterValues)
                {
                    var id = queryDetail.Id;
                    // Only ids the host can still map to a query become starting ids; CheckQueryId
                    // skips the rest.
                    CheckQueryId(id, resolverHost, queriesWithMissingNames, dirtyQueryCallbackAction: (queryId, query) =>
                    {
                        startingIds.Add(queryId);
                    });
                }

                // Starting ids are de-duplicated before the graph lookup and its result is
                // de-duplicated again, so a query reached through several paths is checked once.
                var dependingOn = Graph.NodesDependingOn(startingIds.Distinct().ToArray()).Distinct().ToArray();

                var unfilteredDirtyQueries = new List<ClientQuery>();
                foreach (var id in dependingOn)
                {
                    CheckQueryId(id, resolverHost, queriesWithMissingNames,
                        dirtyQueryCallbackAction: (_, query) =>
                        {
                            unfilteredDirtyQueries.Add(query);
                        });
                }

                // Distinct removes repeats of the same query found through different ids.
                result = unfilteredDirtyQueries.Distinct().ToList();
            }

            return new DirtyQueriesFinderResult(result, queriesWithMissingNames.Distinct().ToList());
        }

        private List<QueryDetails> GetQueriesWithModifiedFilterValues(IExcelControlResolverHost resolverHost, Graph<string> graph)
        {
            var controlResolver = new ExcelControlResolver(resolverHost);

            var queryDetails = Host.GetQueryDetailsOnly().ToList();
            var result = new List<QueryDetails>();

            foreach (var details in queryDetails)
            {
                var query = Host.GetQueryById(details.Id);
                // Cleared before the edges are added and set to this query's table below, so one
                // query's filters never resolve against the previous query's range.
                resolverHost.ResetReferenceRange();

                foreach (var dependency in details.Dependencies)
                {
                    graph.DependsOn(details.Id, dependency.DependsOnQueryId);
                }

                var table = resolverHost.GetRange(details.Id);
                resolverHost.SetReferenceRange(table);

                foreach (var filter in details.Filters)
                {
                    if (!string.IsNullOrWhiteSpace(filter.RefersTo))
                    {
                        // A filter whose reference parses to a named reference also adds an edge
                        // to that name; references that fail to parse or have no name add no edge
                        // but are still resolved below.
                        var reference = AtlasReference.ParseExcel(filter.RefersTo);
                        if (reference != null && !string.IsNullOrWhiteSpace(reference.Name))
                        {
                            graph.DependsOn(details.Id, reference.Name);
                        }

                        // Once a query is marked, its remaining filters still add graph edges but
                        // are not resolved again.
                        var anyAdded = result.Contains(details);

                        if (!anyAdded)
                        {
                            var param = new ResolveControlParameter(
                                filter.RefersTo,
                                isContextual: false,
                                isFormatted: true, isExpandRoundedDates: false
                            );

                            var resolvedControl = controlResolver.Resolve(param);
                            // A control that does not resolve never marks the query.
                            if (resolvedControl.IsResolved)
                            {
                                // Check if query has modified filter
                                if (!string.Equals(filter.LastValue, resolvedControl.GetTextValues()))
                                {
                                    // The comparison is ordinal and case-sensitive: a stored North
                                    // against a control now reading South adds the query, while
                                    // two equal or two null values add nothing.
                                    result.Add(details);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Looks the id up through the host and invokes the callback with the id and the query only
        /// when a query comes back; a null lookup is ignored.
        /// </summary>
        private void CheckQueryId(string queryId, IExcelControlResolverHost resolverHost,
            List<ClientQuery> queriesWithMissingNames,
            Action<string, ClientQuery> dirtyQueryCallbackAction)
        {
            var dirtyQuery = Host.GetQueryById(queryId);
            if (dirtyQuery != null)
            {
                dirtyQueryCallbackAction.Invoke(queryId, dirtyQuery);
            }
        }

        public void Dispose()
        {
            // Empty
        }
    }
}
