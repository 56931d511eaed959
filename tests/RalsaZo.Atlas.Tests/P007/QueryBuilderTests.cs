/*
 * Runs the SQL that AtlasQueryBuilder produces against an in-memory SQLite table, so each test
 * checks filter syntax, rounding, paging or deletes by the rows that come back. The test class is
 * its own IAtlasQueryBuilderCallback and hands the builder one Sales entity (Item text, Qty
 * integer, Day date-time) whatever name it asks for. Each test puts output fields and range
 * filters on the shared data source and has the builder fill a parameter dictionary along with the
 * SQL. It then opens a fresh cache of four rows and runs that SQL with those parameters.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.Query;
using RalsaZo.Atlas.Common.SQLite;
using Xunit;

namespace RalsaZo.Atlas.Tests.P007
{
    public class QueryBuilderTests : IAtlasQueryBuilderCallback
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these fields start empty every time and
        /// tests cannot see each other's filters.
        /// </summary>
        private readonly Entity _sales = new Entity { DsType = DataSourceType.Table };
        private readonly DataSource _ds = DataSource.Create(DataSourceType.Table, "Sales");
        private readonly ServerQuery _query = new ServerQuery();

        public QueryBuilderTests()
        {
            _sales.Attributes["Name"] = "Sales";
            // Each entry is Name:Type; these type names become the column types checked in
            // CacheTableIsBuiltFromEntityAndCopied.
            foreach (var f in new[] { "Item:String", "Qty:Integer", "Day:DateTime" })
            {
                var field = new EntityField();
                field.Attributes["Name"] = f.Split(':')[0];
                field.Attributes["Type"] = f.Split(':')[1];
                _sales.AddField(field);
            }
            _query.AddDataSource(_ds);
        }

        /// <summary>
        /// Every entity lookup gets the Sales entity, and no relation is ever found.
        /// </summary>
        public Entity GetEntity(string name) => _sales;
        public EntityRelation GetEntityRelation(string tableName, string relationName) => null;

        /// <summary>The cache table, built from the entity and filled through DBHelper.</summary>
        private SQLiteConnection OpenCache()
        {
            // A :memory: database exists only while its connection is open, so every call starts
            // from the same four rows.
            var con = DBHelper.GetOpenConnection(SQLiteUtility.CreateConnection("Data Source=:memory:"));
            Run(con, DBHelper.BuildCreateTableSql("main", "Sales", _sales), null);
            var insert = DBHelper.BuildInsertIntoTableSql("main", "Sales",
                new Dictionary<string, string> { { "Item", "p0" }, { "Qty", "p1" }, { "Day", "p2" } });
            // Rows as Item,Qty,Day: apple 3 (3 May), Apricot 4 (20 May), banana 5 (1 June), cherry
            // 7 (4 May); the filter cases below are traced against these.
            foreach (var row in new[] { "apple,3,2020-05-03 10:00:00", "Apricot,4,2020-05-20 08:00:00", "banana,5,2020-06-01 00:00:00", "cherry,7,2020-05-04 00:00:00" })
            {
                var v = row.Split(',');
                Run(con, insert, new Dictionary<string, string> { { "p0", v[0] }, { "p1", v[1] }, { "p2", v[2] } });
            }
            return con;
        }

        /// <summary>
        /// Returns each result row as text: a single column as its value, otherwise the first two
        /// columns joined by | with any further columns dropped. Statements that return no rows
        /// give an empty list, and null parameters mean none.
        /// </summary>
        private static List<string> Run(SQLiteConnection con, string sql, Dictionary<string, string> parameters)
        {
            using (var cmd = con.CreateCommand())
            {
                cmd.CommandText = sql;
                foreach (var p in parameters ?? new Dictionary<string, string>())
                    cmd.Parameters.AddWithValue(p.Key, p.Value);
                var rows = new List<string>();
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                        rows.Add(r.FieldCount == 1 ? Convert.ToString(r[0]) : Convert.ToString(r[0]) + "|" + Convert.ToString(r[1]));
                return rows;
            }
        }

        /// <summary>
        /// Both helpers replace any earlier entry with the same key on the data source.
        /// </summary>
        private void Output(string name, string type) => _ds.OutputFields[name] = FieldOutputField.Create(_ds, name, name, type);
        private void Filter(string name, string value) => _ds.RangeFields[name] = new FieldString(_ds, name, value);

        private List<string> Select()
        {
            var parameters = new Dictionary<string, string>();
            // The builder adds the values its filters need to parameters and the SQL refers to
            // them, so both must go to the same command.
            var sql = new AtlasQueryBuilder(this, "main").BuildQuerySqlStatement(_query, parameters);
            using (var con = OpenCache())
                return Run(con, sql, parameters);
        }

        [Fact]
        public void GroupedRoundedQueryRunsOnSqliteWithRoundAndFmtFunctions()
        {
            // Item a*,banana together with Qty !3 leaves Apricot (4, May) and banana (5, June):
            // apple is removed by !3 and cherry by the item filter, so a* matches Apricot
            // regardless of case. Day rounds to the first of the month and sorts descending,
            // giving June 005 then May 004.
            var day = FieldOutputField.Create("Day", SortOrder.Descending, _ds, "DateTime");
            day.DataRounding = DataRoundingType.Month;
            _ds.OutputFields["Day"] = day;
            _ds.OutputFields["Qty"] = FieldOutputField.Create("Qty", Aggregation.Sum, false, "Integer", _ds);
            Filter("Item", "a*,banana");
            Filter("Qty", "!3");

            var parameters = new Dictionary<string, string>();
            var sql = new AtlasQueryBuilder(this, "main").BuildQuerySqlStatement(_query, parameters);
            List<string> rows;
            using (var con = OpenCache())
                rows = Run(con, "SELECT [Day], fmt('{0:000}', [Qty]) FROM (" + sql + ")", parameters);

            Assert.Equal(2, rows.Count);
            Assert.Equal(new DateTime(2020, 6, 1), Convert.ToDateTime(rows[0].Split('|')[0]));
            Assert.Equal("005", rows[0].Split('|')[1]);
            Assert.Equal(new DateTime(2020, 5, 1), Convert.ToDateTime(rows[1].Split('|')[0]));
            Assert.Equal("004", rows[1].Split('|')[1]);
        }

        /// <summary>
        /// Expected names are in insertion order. 4..7 includes both ends (4, 5, 7); !3,!7 must
        /// both hold; &gt;4 is strict; a space after a comma is allowed; * matches every row;
        /// A*,!apple keeps Apricot; the Day range from 09:00 on 3 May to 4 May keeps apple at 10:00
        /// and cherry at midnight on 4 May.
        /// </summary>
        [Theory]
        [InlineData("Qty", "4..7", "Apricot,banana,cherry")]
        [InlineData("Qty", "!3,!7", "Apricot,banana")]
        [InlineData("Qty", ">4", "banana,cherry")]
        [InlineData("Qty", "3, 7", "apple,cherry")]
        [InlineData("Qty", "*", "apple,Apricot,banana,cherry")]
        [InlineData("Item", "A*,!apple", "Apricot")]
        [InlineData("Day", "2020-05-03 09:00..2020-05-04", "apple,cherry")]
        public void FilterSyntaxSelectsRows(string field, string filter, string expected)
        {
            Output("Item", "String");
            Filter(field, filter);

            Assert.Equal(expected, string.Join(",", Select()));
        }

        [Fact]
        public void PageStartIndexIsOneBased()
        {
            // Qty ascending is 3, 4, 5, 7, and a start index of 2 with a limit of 2 returns the
            // second and third values, 4 and 5, so the index counts from one.
            _ds.OutputFields["Qty"] = FieldOutputField.Create("Qty", SortOrder.Ascending, _ds, "Integer");
            _query.Attributes[AtlasQueryAttributeName.PageStartIndex] = "2";
            _query.Attributes[AtlasQueryAttributeName.PageLimit] = "2";

            Assert.Equal(new[] { "4", "5" }, Select());
        }

        [Fact]
        public void DeleteRemovesOnlyFilteredRows()
        {
            // Qty <5 matches apple (3) and Apricot (4), so only banana and cherry must remain.
            Filter("Qty", "<5");
            var parameters = new Dictionary<string, string>();
            var delete = new AtlasQueryBuilder(this, "main").BuildDeleteQuerySqlStatement(_query, parameters);

            using (var con = OpenCache())
            {
                Run(con, delete, parameters);
                Assert.Equal(new[] { "banana", "cherry" }, Run(con, "SELECT Item FROM Sales ORDER BY rowid", null));
            }
        }

        [Fact]
        public void CacheTableIsBuiltFromEntityAndCopied()
        {
            using (var con = OpenCache())
            {
                Run(con, DBHelper.BuildCreateIndexSql("main", "Sales", "Item", new[] { "Item" }), null);
                // The entity's String, Integer and DateTime become TEXT, INT and DATETIME columns,
                // each NOT NULL.
                Assert.Equal(new[] { "Item|TEXT", "Qty|INT", "Day|DATETIME" }, Run(con, "SELECT name, type FROM pragma_table_info('Sales') WHERE [notnull] = 1", null));
                // The stored value is apple, so equality on Item ignores case.
                Assert.Equal(new[] { "apple" }, Run(con, "SELECT Item FROM Sales WHERE Item = 'APPLE'", null));

                using (var cmd = con.CreateCommand())
                    Run(con, DBHelper.BuildCreateTableFromExistingSql(cmd, "main", "main", "Sales", "Copy"), null);
                Run(con, DBHelper.BuildInsertAsSelectSql("main", "Sales", "main", "Copy"), null);
                Run(con, DBHelper.BuildDropIndexSql("main", "Sales", "Item"), null);
                Run(con, DBHelper.BuildDropTableSql("main", "Sales"), null);

                // After the copy and the drops, sqlite_master lists only the Copy table, holding
                // all four rows; the Sales table and its index are gone.
                Assert.Equal(new[] { "Copy|4" }, Run(con, "SELECT name, (SELECT count(*) FROM Copy) FROM sqlite_master", null));
            }
        }
    }
}
