/*
 * Splits one server query into several by reading the "split-by" range filters whose criteria list
 * comma-separated values. DetectSplitFiltersInQuery runs first: it parses each split filter with
 * ParseSplitCriteria and makes all their value lists the same length.
 * CreateSplitFilterServerQueries then takes that count and dictionary and builds one cloned query
 * per position. CombineFiltersUsingSplitSyntax produces text that ParseSplitCriteria reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Common.Query
{
    public static class ServerQueryFilterSplitter
    {
        private static readonly Regex SplitCriteriaSyntaxRegex;

        static ServerQueryFilterSplitter()
        {
            // Each item is either bracketed, where "]]" stands for a literal "]" and commas are
            // allowed, or bare text with no comma; the bracketed form is tried first.
            const string expression = 
                @"(?:" +
                    @"\[(?<explicit>(\]\]|[^]])*?)\]" + 
                    @"|" +
                    @"(?<implicit>[^,]+)" +
                @")";
            // Anchored at both ends, so the whole string must be items joined by commas; an empty
            // string matches neither form and fails.
            SplitCriteriaSyntaxRegex = new Regex("^" + expression + "(," + expression + ")*$", RegexOptions.Compiled);
        }

        public static bool DetectSplitFiltersInQuery(IServerQuery serverQuery, out int numSplits, out Dictionary<FieldString, List<string>> splitFilters)
        {
            var filters = serverQuery.GetRangeFields();

            int count = 0;
            FieldString splitFilter = null;
            splitFilters = new Dictionary<FieldString, List<string>>();

            numSplits = 0;
            
            // loop through all filters first, identify and parse filter criteria if it's a split filter
            foreach (var filter in filters)
            {
                // Only flagged filters are parsed; other range fields pass through unchanged.
                if (filter.IsSplitByFilter)
                {
                    count++;
                    var criteria = filter.GetCriteria();
                    var splits = ParseSplitCriteria(filter, criteria);
                    // numSplits ends as the longest value list, or 0 when no split filter exists.
                    numSplits = Math.Max(numSplits, splits.Count);
                    // Add throws if the same filter instance appears twice in the range fields.
                    splitFilters.Add(filter, splits);
                    splitFilter = filter;
                }
            }

            // replicate filters
            foreach (var kv in splitFilters)
            {
                var filter = kv.Key;
                var splits = kv.Value;

                // check split count
                if (numSplits != splits.Count)
                {
                    // if doesn't match, check if this is due to only one item was specified
                    if (splits.Count == 1)
                    {
                        // if it is the case, we will take whatever specified in this filter and duplicate it, so they all have the same amount now
                        var replicatedSplits = Enumerable.Repeat(splits.Single(), numSplits).ToList();
                        // The list is changed in place rather than replaced, so the dictionary is
                        // not modified during enumeration. For example, with lists of 3 and 1
                        // items, the single value is copied three times.
                        splits.Clear();
                        splits.AddRange(replicatedSplits);
                    }
                    else
                    {
                        // splitFilter is the last split filter found, used only to name a
                        // counterpart in the error message.
                        var splitFilterName = splitFilter?.Name;
                        if (splitFilterName == null)
                        {
                            throw new Exception("Expect a processed filter.");
                        }
                        throw new Exception($"Split-by filter must have same counts {splitFilterName} ({numSplits}) vs {filter.Name} ({splits.Count})");
                    }
                }
            }

            return count > 0;
        }

        /// <summary>
        /// Expects every list in splitFilterCriteria to hold at least splitCount entries, which
        /// DetectSplitFiltersInQuery ensures.
        /// </summary>
        public static List<IServerQuery> CreateSplitFilterServerQueries(
            IServerQuery serverQuery,
            int splitCount,
            Dictionary<FieldString, List<string>> splitFilterCriteria)
        {
            var queries = new List<IServerQuery>();

            // dont create a master query for as the name suggest probably for display only
            for (var i = 0; i < splitCount; i++)
            {
                // need a clone since sub queries might need to be displayed on their own
                var clonedServerQuery = ObjectCopier.Clone<IServerQuery>(serverQuery, new[] { typeof(ServerQuery) });
                foreach (var kv in splitFilterCriteria)
                {
                    var filter = kv.Key;
                    var criteria = kv.Value[i];

                    // Finds the clone's copy of the filter by data source key and field key, so
                    // the clone must keep the same keys.
                    var clonedFilter = (FieldString)clonedServerQuery.GetDataSource(filter.DataSourceKey).RangeFields[filter.Key];
                    // don't forget to flip the flag, setting criteria marks it as non split
                    clonedFilter.IsSplitByFilter = false;
                    clonedFilter.Value = criteria;
                }
                queries.Add(clonedServerQuery);
            }

            return queries;
        }

        /// <summary>
        /// For example, "a,[b,c],[x]]y]" yields "a", "b,c" and "x]y".
        /// </summary>
        public static List<string> ParseSplitCriteria(FieldString filter, string criteria)
        {
            var m = SplitCriteriaSyntaxRegex.Match(criteria);
            if (!m.Success)
            {
                throw new Exception($"Invalid split-by filter criteria syntax.");
            }

            var result = new List<string>();
            var captures =
                m.Groups["explicit"].Captures.OfType<Capture>().Select(capture => new { @implicit = false, capture.Index, value = capture.Value.Replace("]]", "]") })
                .Concat(m.Groups["implicit"].Captures.OfType<Capture>().Select(capture => new { @implicit = true, capture.Index, value = capture.Value }));

            // Each named group holds its own captures, so they are merged and sorted by position
            // to restore input order.
            foreach (var capture in captures.OrderBy(capture => capture.Index))
            {
                var criteriaValue = capture.value;
                // Only bare values are rejected when they start with "!"; a bracketed value may
                // start with "!".
                if (capture.@implicit && criteriaValue.StartsWith("!"))
                {
                    throw new Exception($"Implicit filter cannot contain NOT operator: {filter.Name}: '{criteriaValue}'");
                }
                result.Add(criteriaValue);
            }
            return result;
        }

        /// <summary>
        /// Wraps every value in brackets and doubles each "]", so ParseSplitCriteria returns the
        /// same values: ["x]y","b"] becomes "[x]]y],[b]".
        /// </summary>
        public static string CombineFiltersUsingSplitSyntax(IEnumerable<string> criteria)
        {
            return String.Join(",", criteria.Select(item => "[" + item.Replace("]", "]]") + "]"));
        }
    }
}
