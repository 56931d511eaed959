/*
 * Static SQL helpers for SQLite tables. Most builders compose Perceiveit query objects and render
 * them with SQLiteUtility.ToSQL, while the rename builder formats raw bracketed text. A few
 * members extend DBFunction for chaining, and others convert values or open connections.
 * BuildCreateTableFromExistingSql runs a caller's command to read a table's stored CREATE text
 * from sqlite_master. MatchCreateTableSql then splits off the column definition so it can be
 * replayed under another database and table name. Index create and drop share one naming rule so
 * they refer to the same index.
 */
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL.AtlasType;
using RalsaZo.Atlas.Common.SQLite;
using Perceiveit.Data;
using Perceiveit.Data.Query;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Text.RegularExpressions;
using RalsaZo.Atlas.Common.Extensions;

namespace RalsaZo.Atlas.Common.Query
{
    public static class DBHelper
    {
        /// <summary>
        /// Name of SQLite's implicit row id column.
        /// </summary>
        public const string RowIdFieldName = "rowid";
        /// <summary>
        /// SQLite has no boolean type, so true and false are stored as the integers 1 and 0.
        /// </summary>
        public const int TRUE = 1;
        public const int FALSE = 0;


        public static string RemoveInvalidFieldChars(string name)
        {
            return CacheEntityBuilder.RemoveInvalidFieldChars(name);
        }

        /// <summary>
        /// Only checks for a space. A null value throws NullReferenceException from Contains.
        /// </summary>
        public static bool ContainsTimeString(string value)
        {
            return value.Contains(" ");
        }

        /// <summary>
        /// Each ":memory:" connection opens its own private SQLite database, which is lost when
        /// that connection closes.
        /// </summary>
        public static DbConnection CreateMemoryDbConnection()
        {
            return SQLiteUtility.CreateConnection("Data Source=:memory:");
        }

        /// <summary>
        /// Keys are column names and values are parameter names. Field and Value are added in the
        /// same iteration, so each column stays paired with its parameter whatever the dictionary's
        /// enumeration order.
        /// </summary>
        public static string BuildInsertIntoTableSql(string databaseName, string tableName, Dictionary<string, string> columnNameParameterNameMap)
        {
            var q = DBQuery.InsertInto(databaseName, tableName);
            foreach (var entry in columnNameParameterNameMap)
            {
                var columnName = entry.Key;
                var columnValue = entry.Value;
                q.Field(columnName);
                q.Value(DBParam.Param(columnValue));
            }
            return SQLiteUtility.ToSQL(q);
        }

        public static string BuildCreateIndexSql(string databaseName, string tableName, string indexName, string[] columnNames)
        {
            // The stored index name is prefixed, so table "Orders" with index "ix" becomes
            // "P_Orders_ix".
            var q = DBQuery.Create.Index(databaseName, GetIndexName(tableName, indexName));
            q.On(tableName);
            q.Columns(columnNames);
            return SQLiteUtility.ToSQL(q);
        }

        /// <summary>
        /// Shared by create and drop so both build the same derived name.
        /// </summary>
        private static string GetIndexName(string tableName, string indexName)
        {
            return $"P_{tableName}_{indexName}";
        }

        public static string BuildDropIndexSql(string databaseName, string tableName, string indexName)
        {
            // IfExists makes dropping a missing index a no-op instead of an error.
            var q = DBQuery.Drop.Index(databaseName, GetIndexName(tableName, indexName)).IfExists();
            return SQLiteUtility.ToSQL(q);
        }

        public static string BuildCreateTableSql(string databaseName, string tableName, Entity entity)
        {
            var q = DBQuery.Create.Table(databaseName, tableName);
            foreach (var field in entity.Fields.Values)
            {
                var fieldType = field.GetFieldType();
                var columnName = field.GetName();
                var dbType = SQLiteUtility.GetDbType(fieldType);

                // NOCASE makes equality and ordering on text columns ignore ASCII case.
                string extraConstraints = (dbType == DbType.String) ? "COLLATE NOCASE" : string.Empty;
                // Every column is created NOT NULL, and the size argument is -1.
                q.Add(columnName, dbType, -1, DBColumnFlags.NotNull, extraConstraints);
            }
            return SQLiteUtility.ToSQL(q);
        }

        public static string BuildDropTableSql(string databaseName, string tableName)
        {
            var q = DBQuery.Drop.Table(databaseName, tableName).IfExists();
            return SQLiteUtility.ToSQL(q);
        }

        public static string BuildInsertAsSelectSql(string sourceDatabase, string sourceTable, string targetDatabase, string targetTable)
        {
            // Every name is validated before any query text is composed.
            ValidateIdentifier(sourceDatabase);
            ValidateIdentifier(sourceTable);
            ValidateIdentifier(targetDatabase);
            ValidateIdentifier(targetTable);
            
            var sourceTableClause = DBTable.Table(sourceDatabase, sourceTable);
            var selectAllFromClause = DBQuery.SelectAll().From(sourceTableClause);
            var insertIntoClause = DBQuery.InsertInto(DBTable.Table(targetDatabase, targetTable));
            insertIntoClause.Select(selectAllFromClause);

            return SQLiteUtility.ToSQL(insertIntoClause);
        }

        public static Time DateTimeToTime(DateTime cellValue)
        {
            // Keeps only hours, minutes and seconds; the date and milliseconds are dropped. For
            // example, 13:05:30 becomes 47130 seconds.
            return new Time((int)new TimeSpan(cellValue.Hour, cellValue.Minute, cellValue.Second).TotalSeconds);
        }

        /// <summary>
        /// Helper method that returns the specified function <see cref="SQLite"/>. The function
        /// names available are limited to the builtin ones (e.g., date, avg, etc).
        /// </summary>
        public static DBFunction Call(this DBFunction functionClause, string name)
        {
            // Sets KnownFunction to Unknown together with the raw name, then returns the same
            // instance so calls can be chained.
            functionClause.KnownFunction = Function.Unknown;
            functionClause.FunctionName = name;
            return functionClause;
        }

        /// <summary>
        /// Helper method that gives the given function a name
        /// </summary>
        public static DBFunction As(this DBFunction function, string alias)
        {
            function.Alias = alias;
            return function;
        }

        public class Functions
        {
            /// <summary>
            /// Lowercase names of SQLite's built-in date and time functions, used as FieldFunction
            /// values by Criterion.
            /// </summary>
            public static readonly string DATE = "date";
            public static readonly string TIME = "time";
        }

        /// <summary>
        /// Helper method that adds a list of <see cref="DBClause"/> to the given function's parameters
        /// </summary>
        public static DBFunction WithParameters(this DBFunction func, params DBClause[] param)
        {
            // Parameters are appended after any the function already has, in the order given.
            func.Parameters.AddRange(param);
            return func;
        }

        public static string BuildRenameTableSql(string databaseName, string oldName, string newName)
        {
            // The names are inserted into raw text inside [...], so each one is validated first; a
            // bracket in a name would end the identifier early.
            newName = ValidateIdentifier(newName);
            oldName = ValidateIdentifier(oldName);
            databaseName = ValidateIdentifier(databaseName);
            return $@"ALTER TABLE [{databaseName}].[{oldName}] RENAME TO [{newName}];";
        }

        /// <summary>
        /// Rejects null, empty or bracket-containing names and otherwise returns the input
        /// unchanged, so it can be used inline. No other characters are checked.
        /// </summary>
        public static string ValidateIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                throw new ArgumentException("Identifier cannot be null or empty");
            }
            var startChar = '[';
            var endChar = ']';
            if (identifier.IndexOf(startChar) > -1 || identifier.IndexOf(endChar) > -1)
            {
                throw new ArgumentException($"Object name such as '{identifier}' are not allowed to contain the control characters that start and terminate identifiers - {startChar} or {endChar}");
            }
            return identifier;
        }

        /// <summary>
        /// A null connection throws NullReferenceException. A connection that is already open is
        /// returned as is. A failure to open is rethrown as a plain Exception with the original as
        /// its inner exception.
        /// </summary>
        public static T GetOpenConnection<T>(T connection) where T : DbConnection
        {
            if (connection == null)
            {
                throw new NullReferenceException("Database connection is null");
            }

            try
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to open database connection: " + ex.Message, ex);
            }
            return connection;
        }

        /// <summary>
        /// The pattern is anchored at the start and uses lazy quantifiers, so a match ends after
        /// the first whitespace character following TABLE.
        /// </summary>
        static readonly Regex _regexCreateTablePrefix = new Regex(@"^\s*?CREATE TABLE\s+?", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Overwrites the caller's CommandText and runs it on that command's connection. It returns
        /// null when no matching table row exists, and otherwise returns the stored definition
        /// under the bracketed target names.
        /// </summary>
        public static string BuildCreateTableFromExistingSql(IDbCommand command, string sourceDatabaseName, string targetDatabaseName, string sourceTableName, string targetTableName)
        {
            // The stored CREATE statement is read from sqlite_master in the source database. The
            // table name must match exactly, and only the first row is used.
            var tableClause = DBTable.Table(sourceDatabaseName, "sqlite_master");
            // The table type and name are sent as string constants, so a differently cased name
            // does not match.
            string sql = SQLiteUtility.ToSQL(DBQuery.Select(DBField.Field("sql"))
                                .From(tableClause)
                                .Where(DBComparison.All(
                                DBComparison.Compare(DBField.Field("type"), Compare.Equals, DBConst.String("table")),
                                DBComparison.Compare(DBField.Field("tbl_name"), Compare.Equals, DBConst.String(sourceTableName)))));

            command.CommandText = sql;

            // ExecuteScalar yields null when no row matches, and the as-cast turns any non-string
            // result into null as well.
            var createTableSql = (command.ExecuteScalar() as string);

            if (!String.IsNullOrEmpty(createTableSql))
            {
                var matchResult = MatchCreateTableSql(createTableSql);
                var definition = matchResult.Definition;
                // Only the definition part is reused; the source identifier is dropped. The target
                // names here are not passed through ValidateIdentifier.
                createTableSql = $"CREATE TABLE [{targetDatabaseName}].[{targetTableName}] {definition}";
            }
            return createTableSql;
        }

        /// <summary>
        /// ToString renders both parts inside angle brackets.
        /// </summary>
        class CreateTableSqlMatchResult
        {
            public CreateTableSqlMatchResult(string identifier, string definition)
            {
                Identifier = identifier;
                Definition = definition;
            }

            public string Identifier { get; }
            public string Definition { get; }

            public override string ToString()
            {
                return "<" + Identifier + ">   <" + Definition + ">";
            }
        }

        private static CreateTableSqlMatchResult MatchCreateTableSql(string input)
        {
            // the idea behind this function is to match the SQL along these lines:

            // CREATE TABLE [name] (IDENTIFIER CHAR(100), ...)

            // and it will produce the following MatchResult:
            // Identifier = "[name]"
            // Definition = "(IDENTIFIER CHAR(100), ...)"

            // hence replacing the identifier of the source with
            // the respective target, we can generate the SQL to recreate
            // the table with the same columns.

            var create = _regexCreateTablePrefix.Match(input);

            // calculate the identifier's start index
            var identifierStartIndex = create.Index + create.Length;
            // The first character after the prefix decides how the identifier ends: a double
            // quote, a bracket, or a bare name.
            var c = input[identifierStartIndex];

            // startIx points at the opening delimiter, so a quoted or bracketed identifier keeps
            // its delimiters.
            var startIx = identifierStartIndex;
            var endIx = -1;
            identifierStartIndex++;

            if (c == '"')
            {
                for(int i = identifierStartIndex; i < input.Length; ++i)
                {
                    if (input[i] == '"')
                    {
                        endIx = i;
                        break;
                    }
                }
            }
            else if (c == '[')
            {
                for (int i = identifierStartIndex; i < input.Length; ++i)
                {
                    if (input[i] == ']')
                    {
                        endIx = i;
                        break;
                    }
                }
            }
            else
            {
                // A bare name ends at the first '(' or space, so in "CREATE TABLE t1(a INT)" the
                // identifier is "t1".
                for (int i = identifierStartIndex; i < input.Length; ++i)
                {
                    char currentChar = input[i];
                    if (currentChar == '(' || currentChar == ' ')
                    {
                        endIx = i - 1; // back up by one since we need to omit the current char and start on the previous to get all valid characters
                        break;
                    }
                }
            }

            // basic verification
            if (startIx < 0 || endIx < startIx)
            {
                // Reached when no closing delimiter or terminator was found and endIx stayed -1.
                throw new Exception("Could find start/end index for identifier");
            }

            // The '(' search starts at the end of the identifier, so a parenthesis inside a quoted
            // or bracketed name is not taken as the definition.
            identifierStartIndex = endIx;

            for (int i = identifierStartIndex; i < input.Length; ++i)
            {
                if (input[i] != ' ')
                {
                    identifierStartIndex = i;
                    break;
                }
            }

            var defStartIx = -1;
            // The definition runs from the first '(' after the identifier to the end of the text,
            // so "[t] (a INT, b TEXT)" gives "(a INT, b TEXT)".
            for(int i = identifierStartIndex; i < input.Length; ++i)
            {
                if (input[i] == '(')
                {
                    defStartIx = i;
                    break;
                }
            }

            if (defStartIx < 0)
            {
                // Raised when the stored text has no parenthesized column list after the name.
                throw new Exception("Invalid definition start index");
            }

            // The end index is inclusive, hence the +1; for "[name]" this yields all six
            // characters.
            var identifier = input.Substring(startIx, endIx - startIx + 1);
            var definition = input.Substring(defStartIx);

            return new CreateTableSqlMatchResult(identifier, definition);
        }

        public static string SQLiteConvertAtlasWildcards(string value)
        {
            // Maps * to % and ? to _, so "ab*c?" becomes "ab%c_". Any % or _ already in the value
            // passes through unchanged and also acts as a LIKE wildcard.
            return value.Replace("*", "%")
                .Replace("?", "_");
        }
    }
}
