using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using Perceiveit.Data.Query;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.SQLite;
using System.Collections.Generic;

namespace RalsaZo.Atlas.Common.Reporting
{
    /// <summary>
    /// A class that contains helper functionality to manipulate the contents of a <see cref="IQueryResult"/>.
    /// </summary>
    public static class QueryResultOperations
    {
        /// <summary>
        /// Converts a <see cref="IQueryResult"/> to a .NET <see cref="DataTable"/>
        /// </summary>
        /// <param name="queryResult">The <see cref="IQueryResult"/> to use as a source for the data table</param>
        /// <param name="serverQuery">The <see cref="IServerQuery"/></param>
        /// <returns>A new .NET <see cref="DataTable"/> with all the data contained in the <see cref="IQueryResult"/> inside</returns>
        public static DataTable ToDataTable(IQueryResult queryResult, IServerQuery serverQuery)
        {
            // Columns are typed from the query fields, but rows are filled by the result's
            // ColumnNames. Each of those names must exist as a column here, or the assignment
            // throws.
            DataTable table = new DataTable(serverQuery.PrimaryDataSource.Name);
            foreach (var column in serverQuery.Fields)
            {
                table.Columns.Add(new DataColumn(column.Key, TypeUtil.DataType(column.GetComputedType())));
            }

            queryResult.InitReader();
            while (queryResult.Read())
            {
                var newRow = table.NewRow();
                foreach (string c in queryResult.ColumnNames)
                {
                    // Nulls are stored as DBNull because a DataRow does not accept null.
                    newRow[c] = queryResult.GetValue(c) ?? System.DBNull.Value;
                }

                table.Rows.Add(newRow);
            }

            return table;
        }

        /// <summary>
        /// Converts a <see cref="IQueryResult"/> to a SQLite database in memory that can be easily searched and manipulated for virtual tables.
        /// <remarks>When the query result is finished with it is up to the caller to clean up the SQLite database using <see cref="SQLiteConnection.Dispose"/></remarks>
        /// </summary>
        /// <param name="queryResult">The <see cref="IQueryResult"/> to convert to a SQLite database</param>
        /// <param name="tableName">The name of the table created in the in-memory database.</param>
        /// <returns>A connection to an in memory database that represents the contents of the <see cref="IQueryResult"/></returns>
        /// <exception cref="System.Exception">If the <see cref="IQueryResult"/> does not have a union query setup</exception>
        public static DbConnection ToSQLite(IQueryResult queryResult, out string tableName)
        {
            if (queryResult.UnionQuery == null)
            {
                throw new System.Exception("A union query must be defined for this functionality to work.");
            }
            // The table name is always "T0", and each call gets its own in-memory database, so
            // names never clash.
            tableName = "T" + 0;
            var connection = SQLiteUtility.CreateConnection("Data Source=:memory:");
            connection.Open();

            DBCreateTableQuery createQuery = DBQuery.Create.Table(tableName);
            List<string> computedTypes = new List<string>();
            for (var c = 0; c < queryResult.UnionQuery.Columns.Count; c++)
            {
                computedTypes.Add(queryResult.UnionQuery.Columns[c].GetComputedType());
                // Columns are named by position, "c0", "c1", ..., and all are NOT NULL. This means
                // FormatCellValueBeforeInsert has to turn nulls into non-null values or the insert
                // fails.
                createQuery.Add("c" + c, SQLiteUtility.GetDbType(computedTypes[c]), -1, DBColumnFlags.NotNull);
            }

            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = SQLiteUtility.ToSQL(createQuery);
                command.ExecuteNonQuery();
            }

            // One prepared insert is reused for every row; only the parameter values change
            // between rows.
            using (var command = connection.CreateCommand())
            {
                var build = DBQuery.InsertInto(tableName);
                var columnLookupTable = new Dictionary<string, DbParameter>();
                int paramCounter = 0;
                for (int c = 0; c < queryResult.UnionQuery.Columns.Count; c++)
                {
                    string columnName = "c" + c;
                    build.Field(columnName);
                    string columnValue = "p" + paramCounter;
                    build.Value(DBParam.Param(columnValue));

                    var param = command.CreateParameter();
                    param.ParameterName = columnValue;
                    command.Parameters.Add(param);
                    columnLookupTable.Add(columnName, param);
                    paramCounter++;
                }

                command.CommandText = SQLiteUtility.ToSQL(build);

                // All inserts run in one transaction, which avoids a commit per row. If an insert
                // throws, the transaction is disposed without Commit and no rows are kept.
                using (var tran = connection.BeginTransaction())
                {
                    queryResult.InitReader();
                    while (queryResult.Read())
                    {
                        for (int c = 0; c < queryResult.UnionQuery.Columns.Count; c++)
                        {
                            // Values are read by the column's position, given as a string ("0",
                            // "1", ...), in the same order as the UnionQuery columns.
                            object value = queryResult.GetValue(c.ToString());
                            value = SQLiteUtility.FormatCellValueBeforeInsert(computedTypes[c], value, true, true);
                            columnLookupTable["c" + c].Value = value;
                        }
                        command.ExecuteNonQuery();
                    }

                    tran.Commit();
                }
            }
            return connection;
        }

        /// <summary>
        /// Copies the contents of a .NET <see cref="DataTable"/> to a series of inserts into a <see cref="IQueryResult"/>
        /// </summary>
        /// <param name="queryResult">The <see cref="IQueryResult"/> to insert the data into</param>
        /// <param name="dataTable">The .NET <see cref="DataTable"/> to get the data from</param>
        public static void CopyFromDataTable(IQueryResult queryResult, DataTable dataTable)
        {
            queryResult.InitReader();
            foreach (DataRow c in dataTable.Rows)
            {
                // Next is called before Add so that each DataRow starts a new result row.
                queryResult.Next();
                foreach (var cName in queryResult.ColumnNames)
                {
                    // Every result column must exist in the DataTable, or the indexer throws.
                    // DBNull is turned back into null.
                    queryResult.Add(cName, c[cName].Equals(System.DBNull.Value) ? null : c[cName]);
                }
            }
        }

        /// <summary>
        /// Creates a new <see cref="QueryResult"/> from a .NET <see cref="DataTable"/>
        /// </summary>
        /// <param name="query">The <see cref="IServerQuery"/> for the <see cref="QueryResult"/></param>
        /// <param name="dataTable">The .NET <see cref="DataTable"/> to take the data from</param>
        /// <returns>A new <see cref="QueryResult"/> that has the data copied in from the <see cref="DataTable"/></returns>
        public static QueryResult CreateQueryResultFromDataTable(IServerQuery query, DataTable dataTable)
        {
            QueryResult result = new QueryResult(query);
            CopyFromDataTable(result, dataTable);
            return result;
        }

        /// <summary>
        /// Creates a new <see cref="QueryResult"/> from a <see cref="IEnumerable{T}"/> of <see cref="Dictionary{TKey,TValue}"/>
        /// </summary>
        /// <param name="masterQuery">The <see cref="IMasterQuery"/> to query against</param>
        /// <param name="resultSet">The result set to convert to a <see cref="QueryResult"/></param>
        /// <returns>A new <see cref="QueryResult"/> that has the data from the result set in it</returns>
        public static QueryResult CreateQueryResultFromListofDictionaries(IMasterQuery masterQuery, IEnumerable<Dictionary<string, object>> resultSet)
        {
            var result = new QueryResult(masterQuery);
            result.InitReader();
            foreach (var row in resultSet)
            {
                result.Next();
                foreach (var columnName in result.ColumnNames)
                {
                    // Every result column must be a key in each dictionary, or the lookup throws
                    // KeyNotFoundException.
                    var value = row[columnName];
                    if(value == System.DBNull.Value)
                    {
                        value = null;
                    }
                    result.Add(columnName, value);
                }
            }
            return result;
        }
    }
}
