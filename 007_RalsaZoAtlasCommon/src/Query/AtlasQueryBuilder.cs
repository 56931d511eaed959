/*
 * Turns an IServerQuery and its range filters into SQL text for select, delete and aggregation
 * statements, built through the Perceiveit query builder with SQLite conventions (rowid ordering
 * and SQLite wildcard conversion). BuildQuerySqlStatement first gives each data source an alias
 * (T0, T1, …). It then builds the select columns, FROM, nested joins, GROUP BY, ORDER BY and
 * finally WHERE, and each of these steps resolves aliases through that shared lookup. The static
 * BuildQueryWhereClause parses filters into AND-ed groups of OR-ed criteria, and BuildQueryWhere
 * turns those groups into comparisons. The two delegate properties that name and locate output
 * columns are instance state: BuildODataAggregationQuerySqlStatement replaces them, and the
 * replacement stays in effect for later calls on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.SQLite;
using Perceiveit.Data;
using Perceiveit.Data.Query;

namespace RalsaZo.Atlas.Common.Query
{
    public class AtlasQueryBuilder
    {
        /// <summary>
        /// Parses one trimmed filter token. An optional leading ! sets NOT, and the rest must match
        /// one alternative, tried in this order: a range min..max with either end optional,
        /// &gt;value, &lt;value, the first entry of AtlasCommon.EmptyStringFilters, text without *
        /// or ? (exact), a lone *, and anything else (like). Example: "!10..20" gives NOT, MIN=10,
        /// MAX=20, while "ab*" fails the exact alternative because of the * and lands in LIKE. MIN
        /// is greedy, so "1..2..3" yields MIN="1..2" and MAX="3".
        /// </summary>
        private static readonly Regex _criteriaParser = new Regex(string.Concat(@"^(?<NOT>!)?(?:(?<INC>(?<MIN>.+)?\.\.(?<MAX>.+)?)|(?:\>(?<GT>.*))|(?:\<(?<LT>.*))|(?<NULL>", Regex.Escape(AtlasCommon.EmptyStringFilters[0]), @")|(?<EX>[^*?]*)|(?<STAR>\*)|(?<LIKE>.*))$"), RegexOptions.Compiled);

        /// <summary>
        /// The default column delegates name each output column by its Name and qualify it with its
        /// data source's alias, so DataSourceKeyToAliasLookup must be filled before they run. A
        /// missing alias is rethrown as KeyNotFoundException naming the field, with the original as
        /// the inner exception.
        /// </summary>
        public AtlasQueryBuilder(IAtlasQueryBuilderCallback callback, string databaseName)
        {
            DatabaseName = databaseName;
            Callback = callback;

            GetDBFieldName = output => output.Name;
            GetDbField = output =>
            {
                try
                {
                    return DBField.Field(GetTableDbAlias(output.DataSourceKey), output.Name);
                }
                catch (KeyNotFoundException e)
                {
                    throw new KeyNotFoundException($"Field '{output.Name}' exception", e);
                }
            };
        }

        /// <summary>
        /// Supplies entity metadata for filter fields and relation definitions for relation joins.
        /// </summary>
        private IAtlasQueryBuilderCallback Callback { get; }

        /// <summary>
        /// Maps each data source key to its SQL table alias. Each select or OData entry point
        /// rebuilds it, and column, join, filter and rowid-ordering code read it. The delete path
        /// neither sets nor reads it.
        /// </summary>
        private Dictionary<string, string> DataSourceKeyToAliasLookup { get; set; }
        /// <summary>
        /// Used as the database qualifier of every table reference built by GetDBTable.
        /// </summary>
        private string DatabaseName { get; }

        /// <summary>
        /// Called once per filter field; the returned field supplies the type information that
        /// CriterionField and the null-token check rely on.
        /// </summary>
        private static EntityField GetEntityField(Entity entity, string fieldName)
        {
            entity.Fields.TryGetValue(fieldName, out EntityField entityField);

            // entityField could be passed in filter parameter
            // Need better error message than 'Object Reference'
            if (entityField == null)
            {
                throw new KeyNotFoundException($"Field '{fieldName}' not found in table '{entity.GetName()}'");
            }

            return entityField;
        }

        /// <summary>
        /// Resolves a data source key to its alias from the current lookup and throws
        /// KeyNotFoundException for an unknown key, so one of the select entry points must have
        /// built the lookup first.
        /// </summary>
        private string GetTableDbAlias(string dataSourceKey)
        {
            if (!DataSourceKeyToAliasLookup.TryGetValue(dataSourceKey, out var alias))
            { // should not happen
                throw new KeyNotFoundException($"No alias for table '{dataSourceKey}'");
            }

            return alias;
        }

        /// <summary>
        /// Produces the column reference for an output field: an alias-qualified Name in normal
        /// selects, or a bare Key in OData aggregation mode.
        /// </summary>
        private GetOutputFieldDBFieldDelegate GetDbField { get; set; }

        /// <summary>
        /// Builds a full SELECT and renders it to text. Filter values reach the SQL only as named
        /// parameters, and paramsList is passed to the Criterion factories together with each
        /// value.
        /// </summary>
        public string BuildQuerySqlStatement(IServerQuery query, Dictionary<string, string> paramsList)
        {
            // Aliases follow DataSourcesList order, so the first source becomes T0 and the second
            // T1. A repeated key makes Dictionary.Add throw ArgumentException. The lookup has to
            // exist before every builder step below, because each step resolves aliases through
            // it.
            DataSourceKeyToAliasLookup = new Dictionary<string, string>();
            for (int i = 0; i < query.DataSourcesList.Count; i++)
            {
                var dsName = query.DataSourcesList[i];
                DataSourceKeyToAliasLookup.Add(dsName.Key, "T" + i);
            }

            // Passing true applies RecordLimit whenever no paging attributes are present.
            var sqlQuery = BuildQuerySelect(query, true);
            BuildQueryFrom(query, sqlQuery);
            // Only the primary source's children are passed here; deeper levels are reached by
            // recursion inside BuildQueryJoins.
            BuildQueryJoins(query.PrimaryDataSource.ChildDataSources.Values, sqlQuery);
            BuildQueryGroupBy(query, sqlQuery);
            BuildQueryOrderBy(query, sqlQuery);

            // Filters are checked against entity metadata, like values have their wildcards
            // converted by the SQLite helper, and filter columns resolve to alias-qualified names.
            BuildSelectQueryWhere(
                BuildQueryWhereClause(query.GetRangeFields, paramsList,
                    Callback.GetEntity, DBHelper.SQLiteConvertAtlasWildcards),
                sqlQuery,
                GetCriterionDBField);
            
            return sqlQuery.ToSQL();
        }

        /// <summary>
        /// Builds DELETE FROM the primary table with the same filter parsing. Filter columns are
        /// bare DbFieldName values without an alias, because the statement has a single unaliased
        /// table.
        /// </summary>
        public string BuildDeleteQuerySqlStatement(IServerQuery query, Dictionary<string, string> paramsList)
        {
            var sqlQuery = BuildQueryDeleteFrom(query);

            BuildDeleteQueryWhere(
                BuildQueryWhereClause(query.GetRangeFields, paramsList,
                    Callback.GetEntity, DBHelper.SQLiteConvertAtlasWildcards), sqlQuery,
                field => DBField.Field(field.DbFieldName));

            return sqlQuery.ToSQL();
        }

        /// <summary>
        /// Deletes target only the primary data source; no joins are added.
        /// </summary>
        private DBDeleteQuery BuildQueryDeleteFrom(IServerQuery query)
        {
            var primaryDataSource = query.PrimaryDataSource;
            return DBQuery.DeleteFrom(GetDBTable(primaryDataSource));
        }

        /// <summary>
        /// Filter column for SELECT: the criterion's DbFieldName qualified by its source alias,
        /// e.g. T1.Name when DataSourceKey belongs to the second data source.
        /// </summary>
        private DBField GetCriterionDBField(CriterionField criterionField)
        {
            string dataSourceKey = criterionField.DataSourceKey;
            return DBField.Field(
                GetTableDbAlias(dataSourceKey),
                criterionField.DbFieldName);
        }

        /// <summary>
        /// Switches the instance to key-based naming: each output column is referenced and aliased
        /// by its Key with no table alias. These delegate changes persist on the instance. No joins
        /// or WHERE clause are built, and isApplyRecordLimit decides whether RecordLimit becomes a
        /// row limit.
        /// </summary>
        public string BuildODataAggregationQuerySqlStatement(IServerQuery query, bool isApplyRecordLimit)
        {
            GetDBFieldName = output => output.Key;
            GetDbField = output =>
            {
                try
                {
                    return DBField.Field(output.Key);
                }
                catch (KeyNotFoundException e)
                {
                    throw new KeyNotFoundException($"Field '{output.Name}' exception", e);
                }
            };
            // Only T0 exists here, so FROM and the rowid fallback ordering refer to the primary
            // table alone.
            DataSourceKeyToAliasLookup = new Dictionary<string, string>
            {
                { query.PrimaryDataSource.Key, "T0" }
            };

            var sqlQuery = BuildQuerySelect(query, isApplyRecordLimit);
            BuildQueryFrom(query, sqlQuery);
            BuildQueryGroupBy(query, sqlQuery);
            BuildQueryOrderBy(query, sqlQuery);

            return sqlQuery.ToSQL();
        }

        /// <summary>
        /// Each range field yields one inner list whose criteria are OR-ed; the inner lists are
        /// AND-ed later. Example: a value of "1..5, &gt;10" yields one list holding Between(1,5)
        /// and GreaterThan(10). A field whose tokens all yield nothing still adds an empty list,
        /// and BuildQueryWhere skips it.
        /// </summary>
        public static List<List<Criterion>> BuildQueryWhereClause(
            Func<List<FieldString>> rangeFieldsFunc,
            Dictionary<string, string> paramsList,
            GetEntityDelegate getEntityCallback,
            ExpandFilterWildcardDelegate processWildCardCallback)
        {
            // the first list represent a series of AND clauses, and the second list element represents a series of OR clauses
            // in between each of the first list element.  Thus, any clauses that need to be grouped together << 
            //      a=1 OR a=2 >> go in the second list, where clauses that are standalone go in the first list

            var whereClause = new List<List<Criterion>>();

            // The entity lookup and field validation run per field, so an unknown field throws
            // before the statement is rendered.
            foreach (var fieldEntry in rangeFieldsFunc())
            {
                // A null value is treated as an empty string.
                var raw = (fieldEntry.Value ?? string.Empty).ToString();

                var criteriaList = new List<Criterion>();

                var entity = getEntityCallback(fieldEntry.DsName);

                var fieldName = fieldEntry.Name;
                var entityField = GetEntityField(entity, fieldName);

                // A pass-through value is kept whole as one exact value, so "a,b" stays one
                // criterion and operator characters are not parsed.
                var fieldDef = new CriterionField(entityField, fieldEntry);
                if (fieldEntry.IsPassThroughFilter)
                {
                    // pass through the input argument without processing it
                    criteriaList.Add(Criterion.Exact(fieldDef, raw, paramsList));
                }
                else
                {
                    // Split parameter string into list of criterion via comma delimiters.
                    foreach (var criterionVal in raw.Split(',').Select(val => val.Trim()))
                    {
                        // Tokens are trimmed, so "1, 2" gives exact matches for "1" and "2".
                        var criterion = BuildFieldCriterion(fieldDef, criterionVal,
                            paramsList, processWildCardCallback);

                        // Add non-null criterion to list before entering into querbuilder like a=1 
                        if (criterion != null)
                        {
                            criteriaList.Add(criterion);
                        }
                    }
                }

                whereClause.Add(criteriaList);
            }

            return whereClause;
        }
        
        /// <summary>
        /// Maps one token to a Criterion using the regex groups. Only one top-level alternative can
        /// succeed per match, so the order of the checks below does not change the outcome. A lone
        /// * or a bare ".." returns null, which drops the token. The empty-value token from
        /// AtlasCommon.EmptyStringFilters is accepted only on date fields, where it gives IS NULL;
        /// other field types throw.
        /// </summary>
        private static Criterion BuildFieldCriterion(
            CriterionField field,
            string criterion,
            Dictionary<string, string> paramsList,
            ExpandFilterWildcardDelegate processWildCardCallback)
        {
            Criterion fieldCriterion = null;

            var criterionString = criterion;

            // Implementation of "not" prefix to operators
            var match = _criteriaParser.Match(criterionString);
            var isNot = match.Groups["NOT"].Success;
            Group group;

            // Only like values pass through processWildCardCallback; exact, range and comparison
            // values are used as written.
            if ((group = match.Groups["LIKE"]).Success)
                // either contains no <,>,.. characters and may contain * or ?
                fieldCriterion = Criterion.Like(field, processWildCardCallback(group.Value), paramsList);
            else if ((group = match.Groups["EX"]).Success)
                // exact match
                fieldCriterion = Criterion.Exact(field, group.Value, paramsList);
            else if ((group = match.Groups["GT"]).Success)
                // greater than min value inclusive of min boundary
                fieldCriterion = Criterion.GreaterThan(field, group.Value, paramsList);
            else if ((group = match.Groups["LT"]).Success)
                // less  than max value inclusive of max boundary
                fieldCriterion = Criterion.LessThan(field, group.Value, paramsList);
            else if (match.Groups["INC"].Success)
            {
                // inclusive range
                var fieldMinVal = match.Groups["MIN"];
                // "10..20" sets both groups and gives Between(10,20); "10.." gives
                // GreaterThanEqual(10); "..20" gives LessThanEqual(20); ".." sets neither, so the
                // criterion stays null.
                var fieldMaxVal = match.Groups["MAX"];

                if (fieldMinVal.Success && fieldMaxVal.Success)
                    // both min and max are within range
                    fieldCriterion = Criterion.Between(field, fieldMinVal.Value, fieldMaxVal.Value, paramsList);
                else if (fieldMinVal.Success)
                    // min value is within range
                    fieldCriterion = Criterion.GreaterThanEqual(field, fieldMinVal.Value, paramsList);
                else if (fieldMaxVal.Success)
                    // max value is within range
                    fieldCriterion = Criterion.LessThanEqual(field, fieldMaxVal.Value, paramsList);
            }

            else if (match.Groups["STAR"].Success)
                // leave criterion null so it is excluded from the search
                criterion = null;

            else if ((group = match.Groups["NULL"]).Success)
                if (field.EntityField.GetFieldType().IsDate()) fieldCriterion = Criterion.Null(field);
                else throw new Exception(field.EntityField.GetFieldType() + " Type does not support null operations.");
            else
            {
                // Everything else should equate to like match.
                fieldCriterion = Criterion.Like(field, criterionString, paramsList);
            }

            // Negation is stored on the criterion, not wrapped here. BuildQueryWhere later applies
            // the NOT and also uses the flag to choose how the comparison joins its group.
            if (fieldCriterion != null) fieldCriterion.IsNegate = isNot;
            return fieldCriterion;
        }

        private DBSelectQuery BuildQuerySelect(IServerQuery query, bool isApplyRecordLimit)
        {
            DBSelectQuery sqlQuery;

            // Null entries are dropped. If none remain, every output field of every data source is
            // selected, and if there are none at all the query falls back to SELECT *.
            var fieldValues = query.Fields.Where(field => field != null).ToList();

            if (fieldValues.Count == 0)
            {
                // If client is not requesting any columns include all fields.
                fieldValues = query.DataSourcesList.SelectMany(ds => ds.OutputFields.Values).ToList();
            }

            if (fieldValues.Count > 0)
            {
                sqlQuery = DBQuery.Select();
                foreach (var output in fieldValues)
                {
                    // The alias is applied only when BuildColumnClause wraps the column. A plain
                    // column keeps its own name, while for example SUM(T0.Qty) is named Qty, or by
                    // Key in OData mode.
                    var aliasName = GetDBFieldName(output);
                    var clause = BuildColumnClause(output, out bool requireAlias);
                    sqlQuery.Field(clause);
                    if (requireAlias)
                    {
                        sqlQuery.As(aliasName);
                    }
                }
            }
            else
            {
                sqlQuery = DBQuery.SelectAll();
            }

            // Paging attributes take priority over RecordLimit. Once PageStartIndex exists,
            // RecordLimit is ignored, even when PageLimit is missing or a value fails to parse; in
            // that case no row limit is set at all.
            if (query.Attributes.TryGetValue(AtlasQueryAttributeName.PageStartIndex, out string startIndex))
            {
                if (query.Attributes.TryGetValue(AtlasQueryAttributeName.PageLimit, out string maxResults)
                    && int.TryParse(startIndex, out int start) && int.TryParse(maxResults, out int limit))
                {
                    // PageStartIndex is 1-based: a start of 3 with a limit of 10 becomes
                    // TopRange(2, 10), which skips two rows.
                    sqlQuery.TopRange(start - 1, limit);
                }
            }
            else if (query.RecordLimit.HasValue && isApplyRecordLimit)
            {
                    // RecordLimit is cast to int before being used as the row count.
                    sqlQuery.TopRange(0, (int)query.RecordLimit.Value);
            }

            return sqlQuery;
        }

        /// <summary>
        /// Wraps the base column in aggregation, then rounding, then inversion, and reports whether
        /// the result needs an alias. Example: Maximum with Invert gives 0 - MAX(T0.x). GROUP BY
        /// and ORDER BY use this same method, so their expressions match the select columns.
        /// </summary>
        private DBClause BuildColumnClause(FieldOutputField outputField, out bool needFieldAlias)
        {
            DBClause clause = GetDbField(outputField);

            needFieldAlias = false;
            var aggregation = outputField.Aggregation;
            if (aggregation != Aggregation.None)
            {
                needFieldAlias = true;
                // Sum is the fallback for any aggregation value not listed below.
                var aggregateFunction = AggregateFunction.Sum;
                switch (aggregation)
                {
                    case Aggregation.Sum:
                        aggregateFunction = AggregateFunction.Sum;
                        break;
                    case Aggregation.Maximum:
                        aggregateFunction = AggregateFunction.Max;
                        break;
                    case Aggregation.Minimum:
                        aggregateFunction = AggregateFunction.Min;
                        break;
                    case Aggregation.Average:
                        aggregateFunction = AggregateFunction.Avg;
                        break;
                    case Aggregation.Count:
                        aggregateFunction = AggregateFunction.Count;
                        break;
                }

                clause = DBAggregate.Aggregate(aggregateFunction, clause);
            }

            // Rounding applies only when the computed type is a date; other types ignore
            // DataRounding. The round function receives the rounding mode's enum name as a string
            // constant, placed before the column.
            if (outputField.DataRounding != DataRoundingType.None)
            {
                if (outputField.GetComputedType().IsDate())
                {
                    clause = DBFunction.Function()
                        .Call("round")
                        .WithParameters(DBConst.String(outputField.DataRounding.ToString()), clause);
                    needFieldAlias = true;
                }
            }

            // Inversion is written as 0 minus the expression, which negates numeric values.
            if (outputField.Invert)
            {
                needFieldAlias = true;
                clause = DBCalc.Calculate(DBConst.Const(0), BinaryOp.Subtract, clause);
            }

            return clause;
        }

        /// <summary>
        /// Gives a column's output alias: Name by default, Key in OData aggregation mode.
        /// </summary>
        private GetDBFieldNameDelegate GetDBFieldName { get; set; }

        /// <summary>
        /// The primary table is aliased from the lookup, so column references built with the same
        /// alias resolve against it.
        /// </summary>
        private void BuildQueryFrom(IServerQuery query, DBSelectQuery sqlQuery)
        {
            var primaryDataSource = query.PrimaryDataSource;

            var primaryTable = GetDBTable(primaryDataSource);

            var alias = GetTableDbAlias(primaryDataSource.Key);

            primaryTable.As(alias);
            sqlQuery.From(primaryTable);
        }

        /// <summary>
        /// Walks the data source tree depth first: each source is joined, then its own children
        /// recursively, before the next sibling. A relation join takes its key pairs from Callback;
        /// any other join builds one pair from ParentFieldName to RelatedFieldName.
        /// </summary>
        private void BuildQueryJoins(IEnumerable<DataSource> joinDataSources, DBSelectQuery sqlQuery)
        {
            foreach (var dataSource in joinDataSources)
            {
                EntityRelation relationship;
                if (dataSource.IsRelationJoin)
                {
                    relationship = Callback.GetEntityRelation(dataSource.ParentDataSourceName, dataSource.ParentFieldName);
                }
                else
                {
                    relationship = new EntityRelation
                    {
                        FieldRelationships = new List<FieldRelationship>
                        {
                            new FieldRelationship
                            {
                                PkField = dataSource.ParentFieldName,
                                FkField = dataSource.RelatedFieldName
                            }
                        }
                    };
                }

                // The join compares the parent's columns, under the alias of
                // ParentFieldDataSourceKey, with the joined table's columns under its own alias.
                var tableAlias = GetTableDbAlias(dataSource.Key);
                var parentFieldAlias = GetTableDbAlias(dataSource.ParentFieldDataSourceKey);

                // An inner join drops unmatched rows, while an outer join becomes a left join that
                // keeps them. Any other mode throws.
                switch (dataSource.JoinMode)
                {
                    case DataSourceJoinMode.InnerJoin:
                        sqlQuery.InnerJoin(GetDBTable(dataSource));
                        sqlQuery.As(tableAlias);
                        break;
                    case DataSourceJoinMode.OuterJoin:
                        sqlQuery.LeftJoin(GetDBTable(dataSource));
                        sqlQuery.As(tableAlias);
                        break;
                    default:
                        throw new Exception("Join mode not supported");
                }

                // The first key pair starts the ON clause and each further pair is AND-ed, so a
                // two-column key becomes ON p.a = c.x AND p.b = c.y.
                for (int index = 0; index < relationship.FieldRelationships.Count; index++)
                {
                    var fieldRelationship = relationship.FieldRelationships[index];
                    if (index == 0)
                    {
                        sqlQuery.On(parentFieldAlias, fieldRelationship.PkField, Compare.Equals, tableAlias, fieldRelationship.FkField);
                    }
                    else
                    {
                        sqlQuery.And(parentFieldAlias, fieldRelationship.PkField, Compare.Equals, tableAlias, fieldRelationship.FkField);
                    }
                }
                
                BuildQueryJoins(dataSource.ChildDataSources.Values, sqlQuery);
            }
        }

        private void BuildQueryGroupBy(IServerQuery query, DBSelectQuery sqlQuery)
        {
            // Grouping happens only when the query aggregates. Every non-null, non-aggregated
            // field is then grouped by its full column expression, including rounding and
            // inversion, so it matches the selected expression.
            if (query.HasAggregation())
            {
                var groupByColumns = query.Fields.Where(outputField => outputField != null)
                    .Where(outputField => outputField.Aggregation == Aggregation.None);

                foreach (var outputField in groupByColumns)
                {
                    var clause = BuildColumnClause(outputField, out var requireAlias);
                    sqlQuery.GroupBy(clause);
                }
            }
        }

        private void BuildQueryOrderBy(IServerQuery query, DBSelectQuery sqlQuery)
        {
            // Sort columns are added in the order the fields appear in query.Fields.
            var columnsOrder = query.Fields
                .Where(col => col != null && col.SortOrder != PCL.SortOrder.None);
            var hasOrder = false;

            foreach (var column in columnsOrder)
            {
                // 0 serves as the ascending value of Order.
                Order sqlOrder = 0;
                switch (column.SortOrder)
                {
                    case PCL.SortOrder.Ascending:
                        sqlOrder = 0;
                        // Set hasOrder because Order By Clause is specified.
                        hasOrder = true;
                        break;
                    case PCL.SortOrder.Descending:
                        sqlOrder = Order.DESC;
                        // Set hasOrder because Order By Clause is specified.
                        hasOrder = true;
                        break;
                }

                var clause = BuildColumnClause(column, out var requireAlias);

                sqlQuery.OrderBy(clause, sqlOrder);
            }

            // When no field is ascending or descending, rows are ordered by the SQLite rowid of
            // each aliased table, which gives a repeatable order.
            if (!hasOrder)
            {
                foreach (var dataSourceAlias in DataSourceKeyToAliasLookup.Values)
                {
                    sqlQuery.OrderBy(DBField.Field(dataSourceAlias, "rowid"), 0);
                }
            }
        }

        /// <summary>
        /// Adapts the shared WHERE builder to DELETE by casting the query to DBDeleteQuery.
        /// </summary>
        private static void BuildDeleteQueryWhere(
            IEnumerable<List<Criterion>> queryWhere,
            DBDeleteQuery sqlQuery,
            GetFilterDBFieldDelegate getDbField)
        {
            void Where(DBQuery query, DBComparison compare) => ((DBDeleteQuery)query).Where(compare);
            void AndWhere(DBQuery query, DBComparison compare) => ((DBDeleteQuery)query).AndWhere(compare);

            BuildQueryWhere(queryWhere, sqlQuery, getDbField, Where, AndWhere);
        }

        /// <summary>
        /// Adapts the shared WHERE builder to SELECT by casting the query to DBSelectQuery.
        /// </summary>
        private static void BuildSelectQueryWhere(
            IEnumerable<List<Criterion>> queryWhere,
            DBSelectQuery sqlQuery,
            GetFilterDBFieldDelegate getDbField)
        {
            void Where(DBQuery query, DBComparison compare) => ((DBSelectQuery)query).Where(compare);
            void AndWhere(DBQuery query, DBComparison compare) => ((DBSelectQuery)query).AndWhere(compare);

            BuildQueryWhere(queryWhere, sqlQuery, getDbField, Where, AndWhere);
        }

        /// <summary>
        /// Each inner list becomes one comparison. The first non-null one is set with
        /// whereCallback, and each later one is AND-ed with andWhereCallback. Lists that yield
        /// nothing, such as only * tokens or like tokens on non-string columns, add no condition.
        /// </summary>
        private static void BuildQueryWhere(
            IEnumerable<List<Criterion>> queryWhere,
            DBQuery sqlQuery,
            GetFilterDBFieldDelegate getDbField,
            Action<DBQuery, DBComparison> whereCallback,
            Action<DBQuery, DBComparison> andWhereCallback)
        {
            var hasWhere = false;
            foreach (var filters in queryWhere)
            {
                DBComparison whereComparison = null;
                foreach (var filter in filters)
                {
                    var filterField = filter.Field;

                    var dbField = getDbField(filterField);
                    var dbFieldType = filterField.DbType;

                    var comparison = GenerateWhereClause(dbField, dbFieldType, filter);
                    if (comparison != null)
                    {
                        // A negated comparison is wrapped in NOT, and the same flag chooses how it
                        // joins the group: negated items are AND-ed and others OR-ed onto what is
                        // already there. "!a,!b" gives NOT a AND NOT b, and "1,2" gives =1 OR =2.
                        // In a mixed list the operator follows each later item, so order matters.
                        bool isNegate = filter.IsNegate;
                        if (isNegate)
                        {
                            comparison = DBComparison.Not(comparison);
                        }

                        if (whereComparison == null)
                        {
                            whereComparison = comparison;
                        }
                        else
                        {
                            whereComparison = isNegate ?
                                DBComparison.All(whereComparison, comparison) :
                                DBComparison.Any(whereComparison, comparison);
                        }
                    }
                }

                if (!hasWhere)
                {
                    if (whereComparison != null)
                    {
                        whereCallback(sqlQuery, whereComparison);
                        hasWhere = true;
                    }
                }
                else
                {
                    if (whereComparison != null)
                    {
                        andWhereCallback(sqlQuery, whereComparison);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a criterion into a comparison against named parameters taken from ParameterNames:
        /// one name for single-value operators, two for Between. Returns null for a like criterion
        /// on a non-string column, so that filter is dropped.
        /// </summary>
        private static DBComparison GenerateWhereClause(DBField dbField, DbType dbFieldType, Criterion criterion)
        {
            var clause = dbField as DBClause;
            var fieldFunction = criterion.FieldFunction;
            List<string> parameters = criterion.ParameterNames;
            CompareOperation comparison = criterion.Compare;

            DBComparison dbComparison = null;
            // An IS NULL test uses the bare column and no parameters, and FieldFunction is applied
            // only to the other operators.
            if (!criterion.Compare.Equals(CompareOperation.Null))
            {
                if (!string.IsNullOrEmpty(fieldFunction))
                {
                    clause = DBFunction.Function().Call(fieldFunction) // Add function i.e. 'upper(field) = upper(param1)'
                        .WithParameters(clause);
                }

                switch (comparison)
                {
                    case CompareOperation.Equals:
                    {
                        dbComparison = DBComparison.Equal(
                            clause,
                            DBParam.Param(parameters[0]));
                        break;
                    }

                    case CompareOperation.GreaterThan:
                    {
                        dbComparison = DBComparison.Compare(
                            clause,
                            Compare.GreaterThan,
                            DBParam.Param(parameters[0]));
                        break;
                    }
                    
                    case CompareOperation.GreaterThanEqual:
                    {
                        dbComparison = DBComparison.Compare(
                            clause,
                            Compare.GreaterThanEqual, 
                            DBParam.Param(parameters[0]));
                        break;
                    }
                    
                    case CompareOperation.LessThan:
                    {
                        dbComparison = DBComparison.Compare(
                            clause,
                            Compare.LessThan,
                            DBParam.Param(parameters[0]));
                        break;
                    }

                    case CompareOperation.LessThanEqual:
                    {
                        dbComparison = DBComparison.Compare(
                            clause,
                            Compare.LessThanEqual,
                            DBParam.Param(parameters[0]));
                        break;
                    }

                    case CompareOperation.Between:
                    {
                        dbComparison = DBComparison.Between(
                            clause,
                            DBParam.Param(parameters[0]),
                            DBParam.Param(parameters[1]));
                        break;
                    }

                    case CompareOperation.Like:
                    {
                        // Use like comparison for string values only
                        if (dbFieldType == DbType.String)
                        {
                            dbComparison = DBComparison.Compare(
                                clause,
                                Compare.Like,
                                DBParam.Param(parameters[0]));
                        }

                        break;
                    }

                    default:
                        throw new ArgumentOutOfRangeException($"Unsupported compare method: {comparison}");
                }
            }
            else
            {
                dbComparison = DBComparison.Compare(clause, Compare.Is, DBConst.Null());
            }

            return dbComparison;
        }

        /// <summary>
        /// Table references are qualified by DatabaseName; callers add any alias.
        /// </summary>
        private DBTable GetDBTable(DataSource dataSource)
        {
            return DBTable.Table(DatabaseName, dataSource.Name);
        }

        /// <summary>
        /// Returns the metadata entity for a data source name used in filters.
        /// </summary>
        public delegate RalsaZo.Atlas.Common.Metadata.Entity GetEntityDelegate(string tableName);
        /// <summary>
        /// Rewrites the wildcard characters of a like value.
        /// </summary>
        public delegate string ExpandFilterWildcardDelegate(string text);
        /// <summary>
        /// Maps a filter field to its SQL column: alias-qualified for selects, bare for deletes.
        /// </summary>
        private delegate DBField GetFilterDBFieldDelegate(CriterionField filter);
        private delegate string GetDBFieldNameDelegate(FieldOutputField outputField);
        private delegate DBField GetOutputFieldDBFieldDelegate(FieldOutputField outputField);
    }
}
