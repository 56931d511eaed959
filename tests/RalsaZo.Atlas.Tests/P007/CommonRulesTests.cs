/*
 * Checks several rules of the shared library, each from inputs built in memory: rows summed after
 * their dates are rounded to the month, one query cloned per item of a split filter, a dependency
 * graph sorted with a cycle in it, offline licence validation against the build date, and union
 * queries compared by their columns. The class sits in the "AtlasFile" collection and derives from
 * AtlasFileTest, so xUnit never runs it in parallel with other classes of that collection.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.LicensingUtilities;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.Query;
using Xunit;

namespace RalsaZo.Atlas.Tests.P007
{
    [Collection("AtlasFile")]
    public class CommonRulesTests : AtlasFileTest
    {

        /// <summary>
        /// The two January rows both round to 2024-01-01 and sum to 10.0 + 5.5 = 15.5, with the
        /// time of day on the second row dropped. The February row rounds to 2024-02-01 and keeps
        /// 1.0.
        /// </summary>
        [Fact]
        public void Transform_RoundsDatesToMonthThenSumsPerMonth()
        {
            var query = new ServerQuery();
            var ds = DataSource.Create(DataSourceType.Table, "Ledger");
            query.AddDataSource(ds);
            var date = FieldOutputField.Create("Posted", Aggregation.None, false, "Date", ds);
            date.DataRounding = DataRoundingType.Month;
            var amount = FieldOutputField.Create("Amount", Aggregation.Sum, false, "Real", ds);
            ds.OutputFields.Add(date.Key, date);
            ds.OutputFields.Add(amount.Key, amount);
            var rows = new List<IList<object>>
            {
                new List<object> { new DateTime(2024, 1, 5), 10.0 },
                new List<object> { new DateTime(2024, 1, 20, 8, 30, 0), 5.5 },
                new List<object> { new DateTime(2024, 2, 3), 1.0 }
            };

            var result = new SummarySortRoundingLimitResultTransform(query, false)
                .Transform(QueryResult.CreateServerResult(query, new[] { date.Key, amount.Key }, rows));

            // Dictionary.Add throws on a repeated key, so the loop also fails if a month comes
            // back in more than one row.
            var sums = new Dictionary<DateTime, decimal>();
            result.InitReader();
            while (result.Read())
                sums.Add((DateTime)result.GetValue(date.Key), Convert.ToDecimal(result.GetValue(amount.Key)));
            Assert.Equal(new Dictionary<DateTime, decimal> { { new DateTime(2024, 1, 1), 15.5m }, { new DateTime(2024, 2, 1), 1.0m } }, sums);
        }

        [Fact]
        public void SplitByFilters_GiveOneClonedQueryPerItem()
        {
            var query = new ServerQuery();
            var ds = DataSource.Create(DataSourceType.Table, "Orders");
            query.AddDataSource(ds);
            // Square brackets quote each item and a doubled ]] stands for one literal bracket, so
            // Region holds the two items North and So]uth, while Year has the single item 2024.
            ds.AddFilter("Region", "Region", "[North],[So]]uth]").AddFilter("Year", "Year", "2024");
            // Both filters are flagged, but only Region has more than one item, so two split
            // queries are expected (2 × 1).
            foreach (var filter in query.GetRangeFields()) filter.IsSplitByFilter = true;

            Assert.True(ServerQueryFilterSplitter.DetectSplitFiltersInQuery(query, out int count, out var splits));
            var queries = ServerQueryFilterSplitter.CreateSplitFilterServerQueries(query, count, splits);

            Assert.Equal(2, queries.Count);
            Assert.Equal(new[] { "North", "2024" }, queries[0].GetRangeFields().ConvertAll(f => f.GetCriteria()));
            Assert.Equal(new[] { "So]uth", "2024" }, queries[1].GetRangeFields().ConvertAll(f => f.GetCriteria()));
            // The clones no longer carry the split flag, and the source query keeps its full
            // bracketed criteria, so the split works on copies.
            Assert.DoesNotContain(queries[1].GetRangeFields(), f => f.IsSplitByFilter);
            Assert.Equal("[North],[So]]uth]", query.GetRangeFields()[0].GetCriteria());
        }

        [Fact]
        public void GraphSort_PutsDependenciesFirstAndKeepsCycleMembers()
        {
            var graph = new Graph<StringGraphNode>();
            graph.DependsOn("Report", "Sales");
            graph.DependsOn("Report", "Costs");
            graph.DependsOn("sales", "Rates");
            graph.DependsOn("Costs", "Rates");
            graph.DependsOn("Loop1", "Loop2");
            graph.DependsOn("Loop2", "Loop1");

            var order = graph.Sort().ConvertAll(n => n.Value.ToLowerInvariant());

            // DependsOn is given "sales" in lower case, yet the graph holds six nodes (Report,
            // Sales, Costs, Rates, Loop1, Loop2), so node names match without regard to case;
            // Rates must come first since Sales and Costs both depend on it.
            Assert.Equal(6, order.Count);
            Assert.Equal("rates", order[0]);
            Assert.True(order.IndexOf("sales") < order.IndexOf("report"));
            Assert.True(order.IndexOf("costs") < order.IndexOf("report"));
            // Loop1 and Loop2 depend on each other, and the sort still returns them rather than
            // dropping them.
            Assert.Contains("loop1", order);
        }

        /// <summary>
        /// Builds the smallest licence document the validator is given: the type, and the expiry
        /// date written as DateTime ticks.
        /// </summary>
        private static XmlDocument Licence(string type, DateTime expiry)
        {
            var doc = new XmlDocument();
            doc.LoadXml($"<License><LicenseType>{type}</LicenseType><ExpiryDate>{expiry.Ticks}</ExpiryDate></License>");
            return doc;
        }

        [Fact]
        public void OfflineValidation_RefusesExpiredTrialAndLapsedMaintenance()
        {
            var location = AtlasFile.AtlasIOLocation.AppData;
            // A trial with no recorded run date counts as expired, whatever its expiry date.
            Assert.Equal(LicUtil.LICENSE_EXPIRED_MSG, LicUtil.OfflineLicenseValidation(Licence("Trial", DateTime.Today.AddYears(50)), location));
            // A customer licence whose maintenance ended before this build was made.
            Assert.StartsWith("Your Atlas maintenance agreement has lapsed",
                LicUtil.OfflineLicenseValidation(Licence("Customer", AtlasVersion.BUILD_DATE.AddDays(-1)), location));
            // An expiry one day after the build date passes, shown by a null message.
            Assert.Null(LicUtil.OfflineLicenseValidation(Licence("Customer", AtlasVersion.BUILD_DATE.AddDays(1)), location));
        }

        [Fact]
        public void UnionQueryComparer_MasterQueriesWithDifferentColumnCountsDiffer()
        {
            // Builds a union holding a single master query over the orders query, with the id
            // column alone or with the amount column as a second one.
            UnionQuery Union(int columns)
            {
                var serverQuery = CommonJobsTests.OrdersQuery(out var id, out var amount);
                var master = new MasterQuery(serverQuery);
                master.Columns.Add(FieldColumn.Create(serverQuery, id, 0));
                if (columns > 1) master.Columns.Add(FieldColumn.Create(serverQuery, amount, 1));
                var union = new UnionQuery();
                union.AddMasterQuery(master);
                return union;
            }

            Assert.True(new UnionQueryComparer().IsSameUnionQuery(Union(1), Union(1)));
            // The two unions differ only in column count, and the comparer reports them as
            // different.
            Assert.False(new UnionQueryComparer().IsSameUnionQuery(Union(1), Union(2)));
        }
    }
}
