/*
 * Builds a dependency graph between client queries from the controls that their range filters and
 * primary data sources refer to. It then answers which queries depend on given controls and in
 * what order queries come out of the graph's sort. Load must run first, because it creates the
 * graph and the name lookup that every other member reads. Graph nodes are upper-cased titles and
 * the lookup ignores case, so nodes map back to the queries with their original titles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.Common
{
    public class QueryDependencyGraph
    {
        private Graph<string> _graph;

        private ParseReferenceDelegate ParseCallback { get; }

        private Dictionary<string, ClientQuery> LookupQueryByName { get; set; }

        public ClientQuery GetQueryByName(string name)
        {
            LookupQueryByName.TryGetValue(name, out var clientQuery);
            return clientQuery;
        }

        public QueryDependencyGraph(ParseReferenceDelegate parseCallback)
        {
            ParseCallback = parseCallback;
        }
        public void Load(IEnumerable<ClientQuery> queries)
        {
            _graph = new Graph<string>();
            LookupQueryByName = new Dictionary<string, ClientQuery>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var query in queries)
            {
                if (query == null) continue;
                // Upper-casing both the title and each referenced name makes "Region" and "REGION"
                // one node.
                var name = query.ContentControlTitle?.ToUpperInvariant();
                var referencedControls = GetQueryReferences(query).ToArray();
                if (referencedControls.Any())
                {
                    foreach (var reference in referencedControls)
                    {
                        _graph.DependsOn(name, reference.Name?.ToUpperInvariant());
                    }
                }
                else
                {
                    _graph.AddNode(name);
                }

                // A later query with the same title, in any letter case, replaces the earlier one
                // in the lookup.
                LookupQueryByName[query.ContentControlTitle] = query;
            }
        }

        public List<ClientQuery> FindDependents(IEnumerable<string> controlNames)
        {
            var dependents = new List<ClientQuery>();

            foreach (var name in controlNames)
            {
                LookupQueryByName.TryGetValue(name, out var _ );
                var dependentQueries =
                    _graph.NodesDependingOn(name?.ToUpperInvariant())
                        .Select(node =>
                        {
                            LookupQueryByName.TryGetValue(node, out var clientQuery);
                            return clientQuery;
                        })
                        .Where(item => item != null);

                dependents.AddRange(dependentQueries);
            }

            // Distinct removes a query reached through several of the given names, so each appears
            // once.
            return dependents.Distinct().ToList();
        }

        public IEnumerable<ClientQuery> GetSortedQueries()
        {
            // Sorted nodes that are only referenced control names, not query titles, have no
            // lookup entry and are dropped.
            return _graph.Sort().Select(GetQueryByName).Where(query => query != null);
        }

        private IEnumerable<AtlasReference> GetQueryReferences(ClientQuery query)
        {
            return query.GetServerQueries()
                .SelectMany(server =>
                {
                    var references = server.GetRangeFields()
                        .Select(filter => filter.GetRefersTo())
                        .Select(ParseReference)
                        .Where(reference => reference != null)
                        .ToList();

                    // A primary data source that is itself a control adds a dependency on that
                    // control, besides those from the range-field RefersTo texts.
                    if (server.PrimaryDataSource.DataSourceType == DataSourceType.ControlName)
                    {
                        references.Add(ParseReference(server.PrimaryDataSource.Name));
                    }

                    return references;
                })
                .Where(refer => refer != null);
        }

        private AtlasReference ParseReference(string refersTo)
        {
            return ParseCallback(refersTo);
        }
    }
}
