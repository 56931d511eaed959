/*
 * Builds a cache-table Entity schema from the output columns of a union query, and checks whether
 * an existing cached entity still matches what the query would produce. The dictionary-based
 * overload resolves labels from nested connection-then-data-source entity lookups and delegates to
 * the mapping overload. The mapping overload turns each column into an EntityField with a unique
 * name, adds every field to a default group, stores the first server query's connection and
 * registers indexes. IsCacheQueryEntityIdentical fills that lookup through a caller's delegate,
 * rebuilds the entity and compares the two schemas, while CacheEntityQueryMapping records the
 * column-to-field pairs that the index step reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Common.Query
{
    public static class CacheEntityBuilder
    {
        /// <summary>
        /// Matches any character outside ASCII letters, digits and underscore, so
        /// RemoveInvalidFieldChars turns "Order Date-1" into "OrderDate1".
        /// </summary>
        private static readonly Regex _invalidCharRegex = new Regex("[^a-zA-Z0-9_]", RegexOptions.Compiled);
        /// <summary>
        /// Attribute key under which the connection name of the first server query is stored on the
        /// built entity.
        /// </summary>
        private const string ConnectionKey = "Connection";

        public static string RemoveInvalidFieldChars(string name)
        {
            return _invalidCharRegex.Replace(name, string.Empty);
        }

        /// <summary>
        /// The table label comes from the primary data source of the first server query. The
        /// tableName fallback applies only when there are no server queries, and the overload
        /// called below then throws anyway.
        /// </summary>
        public static Entity BuildEntityFromQuery(string tableName, IUnionQuery query, Dictionary<string, Dictionary<string, Entity>> entities)
        {
            // Falls back to the raw entity name only when the found entity has no label;
            // LookupEntity throws KeyNotFoundException for an unknown connection or entity rather
            // than returning null.
            GetEntityLabelDelegate getEntityLabel = (connectionName, entityName) =>
                LookupEntity(entities, connectionName, entityName)?.GetLabel() ?? entityName;
            // Has no fallback: a field missing from the entity makes GetEntityField throw.
            GetEntityFieldLabelDelegate getEntityFieldLabel = (connectionName, entityName, fieldName) =>
                GetEntityField(
                    LookupEntity(entities, connectionName, entityName),
                    fieldName
                )
                .GetLabel();

            var tableLabel = query.MasterQueries
                .SelectMany(master => master.ServerQueries)
                .Select(server => getEntityLabel(server.DataConnection.Name, server.PrimaryDataSource.Name))
                .FirstOrDefault() ?? tableName;
            return BuildEntityFromQuery(
                tableName,
                tableLabel,
                query,
                getEntityLabel,
                getEntityFieldLabel
            )
            .CacheEntity;
        }

        /// <summary>
        /// Returns the built entity together with the column-to-field mapping, so callers can trace
        /// each query column to its cache field.
        /// </summary>
        public static CacheEntityQueryMapping BuildEntityFromQuery(string tableName, string tableLabel, IUnionQuery query,
            GetEntityLabelDelegate getEntityLabel,
            GetEntityFieldLabelDelegate getEntityFieldLabel)
        {
            // Flattens server queries across all master queries; the first one decides the
            // connection recorded on the entity.
            var queries = query.MasterQueries.SelectMany(master => master.ServerQueries).ToList();
            var cacheQuery = queries.FirstOrDefault();
            if (cacheQuery == null) throw new NullReferenceException("Cache query must have at least 1 server query");
            string connectionName = cacheQuery.DataConnection.Name;

            var result = new Entity();
            result.DsType = DataSourceType.Cache;
            result.SetName(tableName);
            result.SetLabel(tableLabel);

            var cacheFields = new List<EntityField>();
            var columnList = query.Columns;

            // Resolved before the main loop so that label lookups use the connection that actually
            // owns each field when server queries span several connections. A field that no server
            // query contains stops the build here.
            var columnConnectionMap = new Dictionary<FieldOutputField, string>();
            foreach (var column in columnList.OfType<FieldColumn>())
            {
                var serverQuery = queries.FirstOrDefault(item => item.Fields.Contains(column.Field));
                if (serverQuery == null)
                    throw new Exception("Field column '" + column.Field.Key + "' is used but not added in query");
                columnConnectionMap[column.Field] = serverQuery.DataConnection.Name;
            }

            var formatColumnNames = GetFormatColumnNames();
            var mapping = new CacheEntityQueryMapping();

            foreach (var column in columnList)
            {
                string columnName;
                string columnLabel;
                var fieldType = column.GetComputedType();
                var dataSourceKey = "";
                var unique = false;

                // Mapped from a source field
                if (column is FieldColumn)
                {
                    var fieldColumn = ((FieldColumn) column).Field;

                    columnName = RemoveInvalidFieldChars(fieldColumn.Name);
                    columnLabel = fieldColumn.Label;
                    dataSourceKey = fieldColumn.DataSourceKey;

                    if (string.IsNullOrEmpty(columnLabel))
                    {
                        string columnConnectionName;
                        if (!columnConnectionMap.TryGetValue(fieldColumn, out columnConnectionName))
                            throw new KeyNotFoundException(string.Format(
                                "Connection for field column '{0}' not found", fieldColumn.Key));
                        columnLabel = getEntityFieldLabel.Invoke(columnConnectionName, fieldColumn.DsName,
                            fieldColumn.Name);
                    }

                    // Only non-aggregated source fields are flagged unique; any aggregation makes
                    // the column non-unique.
                    unique = fieldColumn.Aggregation == Aggregation.None;

                    // A second "Id" from data source Orders becomes "Orders_Id". If that name is
                    // also taken, the numeric suffix loop below resolves it.
                    if (IsEntityFieldExists(cacheFields, columnName)) columnName = fieldColumn.DsName + "_" + columnName;
                }
                // Its a transformation column
                else if (formatColumnNames.ContainsKey(column.GetType()))
                {
                    columnName = column.Name;
                    columnLabel = column.Label;
                    // A transformation column with no name gets the default for its exact runtime
                    // type from GetFormatColumnNames. A subclass of a listed type is not found and
                    // reaches the exception below.
                    if (string.IsNullOrEmpty(columnName)) columnName = formatColumnNames[column.GetType()];
                }
                else throw new Exception("Unsupported column type: " + column);

                var currentColumnName = columnName;
                var nameIterator = 1;
                // The suffix starts at 2, so repeated "Calculation" columns become "Calculation",
                // "Calculation2", "Calculation3". The check ignores case, so "id" and "ID" also
                // collide.
                while (IsEntityFieldExists(cacheFields, columnName))
                    columnName = currentColumnName + ++nameIterator;

                // The label falls back to the final, possibly suffixed, name.
                columnLabel = string.IsNullOrEmpty(columnLabel) ? columnName : columnLabel;
                var entityField = new EntityField()
                    .SetName(columnName)
                    .SetLabel(columnLabel)
                    .SetFieldType(fieldType)
                    .SetUnique(unique)
                    .SetVisible()
                    .SetHelpText(string.Empty)
                    .SetDataSourceKey(dataSourceKey);
                // Fields keep the order of query.Columns, and the same EntityField instance is
                // shared by the field list, the default group and the mapping.
                cacheFields.Add(entityField);
                mapping.MapColumn(column, entityField);
            }

            // Add to result
            foreach (var f in cacheFields)
            {
                var name = f.GetName();
                result.Fields.Add(name, f);
            }

            // The default group holds every cache field and replaces any group already stored
            // under the same key.
            var defaultGroup = new EntityFieldGroup();
            defaultGroup.SetName(AtlasExtensions.AUTO_REPORT);
            foreach (var f in cacheFields)
            {
                defaultGroup.Fields.Add(f.GetName(), f);
            }
            result.Groups[AtlasExtensions.AUTO_REPORT] = defaultGroup;

            result.Attributes[ConnectionKey] = connectionName;

            // Register index list
            if (query is UnionQuery mq && mq.IndexList != null)
                foreach (var item in mq.IndexList)
                {
                    // The index field list is deep-copied through ObjectCopier before matching.
                    var indexFields = ObjectCopier.Clone(item.IndexFieldList.ToList());
                    var columns = new List<string>();
                    foreach (var indexField in indexFields)
                    {
                        // Looks for mapped FieldColumns whose ColumnIndex and FieldKey both equal
                        // those of the index field.
                        var indexedColumns = mapping.CacheFieldLookup.Select(r => r.Key)
                            .Where(r => r is FieldColumn).ToList().Where(r =>
                                r.ColumnIndex == indexField.ColumnIndex &&
                                string.Equals(((FieldColumn) r).FieldKey, indexField.Key)).ToList();
                        // A column is added only on exactly one match; zero or several matches are
                        // skipped silently, so an index can end up with fewer columns or none.
                        if (indexedColumns.Count() == 1)
                        {
                            columns.Add(mapping.CacheFieldLookup[indexedColumns.First()].GetName());
                        }
                    }

                    result.Indexes.Add(item.IndexName, columns);
                }

            mapping.CacheEntity = result;
            mapping.Query = query;
            return mapping;
        }

        /// <summary>
        /// Uses an invariant, case-insensitive comparison, the same rule the name deduplication
        /// relies on.
        /// </summary>
        private static bool IsEntityFieldExists(List<EntityField> fields, string name)
        {
            return fields.Any(f => string.Equals(f.GetName(), name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// An unknown connection and an unknown entity throw with different messages. A null inner
        /// dictionary or a null entity value is reported as a missing entity.
        /// </summary>
        private static Entity LookupEntity(Dictionary<string, Dictionary<string, Entity>> entities, string connectionName, string name)
        {
            Entity resultEntity = null;
            if (!entities.TryGetValue(connectionName, out var entitiesByDataSource))
                throw new KeyNotFoundException(string.Format("Connection '{0}' not found", connectionName));
            entitiesByDataSource?.TryGetValue(name, out resultEntity);
            if (resultEntity == null) throw new KeyNotFoundException(string.Format("Entity '{0}' not found", name));
            return resultEntity;
        }

        /// <summary>
        /// Throws KeyNotFoundException naming both the field and the table when the key is absent
        /// or maps to null.
        /// </summary>
        public static EntityField GetEntityField(Metadata.Entity entity, string fieldName)
        {
            entity.Fields.TryGetValue(fieldName, out var field);
            if (field == null)
            {
                throw new KeyNotFoundException(string.Format("Field '{0}' not found in table '{1}'", fieldName,
                    entity.GetName()));
            }

            return field;
        }

        /// <summary>
        /// Creates a new dictionary on every call, keyed by exact column type, which gives each
        /// transformation kind its default name.
        /// </summary>
        private static Dictionary<Type, string> GetFormatColumnNames()
        {
            return new Dictionary<Type, string>
            {
                {typeof(FormatColumn), "Calculation"},
                {typeof(RankColumn), "Row"},
                {typeof(PercentageColumn), "Percentage"},
                {typeof(RunningBalanceColumn), "Balance"},
                {typeof(ManagedColumn), "Managed"}
            };
        }

        /// <summary>
        /// Fetches each distinct connection and data source pair once through getEntityByName,
        /// rebuilds the entity under the cached entity's name and compares the schemas. A null
        /// entity from the delegate makes the rebuild throw when a label is looked up.
        /// </summary>
        public static bool IsCacheQueryEntityIdentical(IUnionQuery query, Entity cacheEntity,
            GetEntityByNameDelegate getEntityByName)
        {
            var tableName = cacheEntity.GetName();
            var entities = new Dictionary<string, Dictionary<string, Entity>>();

            foreach (var serverQuery in query.MasterQueries.SelectMany(master => master.ServerQueries))
            {
                var connectionName = serverQuery.DataConnection.Name;
                entities.TryGetValue(connectionName, out var entitiesByDataSource);
                if (entitiesByDataSource == null)
                {
                    entitiesByDataSource = new Dictionary<string, Entity>();
                    entities[connectionName] = entitiesByDataSource;
                }

                foreach (var dataSource in serverQuery.DataSourcesList)
                {
                    var dataSourceName = dataSource.Name;
                    if (entitiesByDataSource.ContainsKey(dataSourceName))
                        continue;

                    var entity = getEntityByName(connectionName, dataSourceName);
                    entitiesByDataSource[dataSourceName] = entity;
                }
            }

            var buildEntity = BuildEntityFromQuery(tableName, query, entities);
            return CompareEntitySchemas(cacheEntity, buildEntity);
        }

        /// <summary>
        /// Compares the entity name, the field count and, for each key of entity1, the name and
        /// type of the matching field in entity2. Labels, uniqueness, groups, attributes and
        /// indexes are not compared, so differences there still count as identical.
        /// </summary>
        private static bool CompareEntitySchemas(Entity entity1, Entity entity2)
        {
            if (!Equals(entity1.GetName(), entity2.GetName())) return false;
            if (!Equals(entity1.Fields.Count, entity2.Fields.Count)) return false;
            foreach (var field in entity1.Fields)
            {
                var fieldName = field.Key;
                var value = field.Value;

                entity2.Fields.TryGetValue(fieldName, out var value2);
                if (value2 == null) return false;
                if (!Equals(value.GetName(), value2.GetName())) return false;
                if (!Equals(value.GetFieldType(), value2.GetFieldType())) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Holds the result of one build pass: the query, the entity made from it and the field created
    /// for each column.
    /// </summary>
    public class CacheEntityQueryMapping
    {
        /// <summary>
        /// Keyed by column instance, and the index registration looks entity field names up here.
        /// </summary>
        public Dictionary<Column, EntityField> CacheFieldLookup { get; } = new Dictionary<Column, EntityField>();

        public IUnionQuery Query { get; set; }

        public Entity CacheEntity { get; set; }
        /// <summary>
        /// Uses Dictionary.Add, so mapping the same column key twice throws ArgumentException.
        /// </summary>
        public void MapColumn(Column column, EntityField cacheField)
        {
            CacheFieldLookup.Add(column, cacheField);
        }
    }
}
