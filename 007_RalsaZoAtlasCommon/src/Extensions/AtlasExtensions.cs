/*
 * Extension helpers that read and write a string-keyed Attributes map on metadata entities,
 * fields, field groups and relations, plus helpers that flatten a ClientQuery's union query into
 * its server queries, data sources and connections. The setters overwrite any existing value and,
 * except SetRelatedTableName, return the same instance so calls can be chained, e.g.
 * entity.SetName("Sales").SetLabel("Sales Orders"). The getters use TryGetValue, so a missing
 * attribute comes back as null rather than throwing. Boolean-like flags are kept as text, so each
 * reader must parse the exact form its setter wrote.
 */
using RalsaZo.Atlas.Common.Logging;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Common.Extensions
{
    public static class AtlasExtensions
    {
        public static readonly string AUTO_REPORT = "AutoReport";

        /// <summary>
        /// Set Dataset Metadata Name Attribute Value
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="groupName"></param>
        public static Entity SetName(this RalsaZo.Atlas.Common.Metadata.Entity entity, string groupName)
        {
            entity.Attributes["Name"] = groupName;
            return entity;
        }

        public static Entity SetDsType(this RalsaZo.Atlas.Common.Metadata.Entity entity, DataSourceType type)
        {
            // DsType is a typed property on the entity rather than an entry in Attributes, so the
            // attribute getters never see it.
            entity.DsType = type;
            return entity;
        }

        /// <summary>
        /// Set Dataset Metadata Label Attribute Value
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="name"></param>
        public static Entity SetLabel(this RalsaZo.Atlas.Common.Metadata.Entity entity, string name)
        {
            entity.Attributes["Label"] = name;
            return entity;
        }

        /// <summary>
        /// Get Dataset Metadata Label Attribute Value
        /// </summary>
        /// <param name="entity"></param>
        public static string GetLabel(this RalsaZo.Atlas.Common.Metadata.Entity entity)
        {
            string value;
            // When Label is absent, TryGetValue leaves value null, so callers get null instead of
            // an exception.
            entity.Attributes.TryGetValue("Label", out value);
            return value;
        }

        /// <summary>
        /// Get Dataset Metadata Name Attribute Value
        /// </summary>
        /// <param name="entity"></param>
        public static string GetName(this RalsaZo.Atlas.Common.Metadata.Entity entity)
        {
            string value;
            entity.Attributes.TryGetValue("Name", out value);
            return value;
        }


        /// <summary>
        /// Add Field to Entity Fields Dictionary 
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="entityField"></param>
        public static Entity AddField(this RalsaZo.Atlas.Common.Metadata.Entity entity, EntityField entityField)
        {
            (entity.Fields ?? (entity.Fields = new Dictionary<string, EntityField>(StringComparer.OrdinalIgnoreCase))).Add(GetName(entityField), entityField);
            // The field has just been stored under its Name attribute. A Fields dictionary created
            // here compares keys case-insensitively, so adding "amount" after "Amount" makes Add
            // throw. A field with no Name gives a null key, which also throws.
            return entity;
        }

        /// <summary>
        /// AddField uses this as the dictionary key. It returns null when the field has no Name
        /// attribute.
        /// </summary>
        public static string GetName(this RalsaZo.Atlas.Common.Metadata.EntityField entityField)
        {
            string value;
            entityField.Attributes.TryGetValue("Name", out value);
            return value;
        }

        public static string GetLabel(this RalsaZo.Atlas.Common.Metadata.EntityField entityField)
        {
            string value;
            entityField.Attributes.TryGetValue("Label", out value);
            return value;
        }

        /// <summary>
        /// This takes the IEntityField interface, so it reads the type from any implementation,
        /// while SetFieldType only accepts the concrete EntityField or Field.
        /// </summary>
        public static string GetFieldType(this RalsaZo.Atlas.Common.Metadata.IEntityField entityField)
        {
            string value;
            entityField.Attributes.TryGetValue("Type", out value);
            return value;
        }

        public static EntityField SetUnique(this RalsaZo.Atlas.Common.Metadata.EntityField entityField, bool isUnique)
        {
            // bool.ToString writes "True" or "False", which GetUnique parses back.
            entityField.Attributes["UniqueField"] = isUnique.ToString();
            return entityField;
        }
        
        public static bool GetUnique(this RalsaZo.Atlas.Common.Metadata.EntityField entityField)
        {
            string isUnique;
            bool isUniqueField = false;
            // A missing attribute, or text bool.TryParse rejects such as "Yes", leaves the result
            // false. Parsing ignores case, so "true" also counts as unique.
            if (entityField.Attributes.TryGetValue("UniqueField", out isUnique))
            {
                bool.TryParse(isUnique, out isUniqueField);
            }
            return isUniqueField;
        }



        public static EntityField SetFieldType(this RalsaZo.Atlas.Common.Metadata.EntityField entityField, string type)
        {
            entityField.Attributes["Type"] = type;
            return entityField;
        }

        public static EntityField SetName(this RalsaZo.Atlas.Common.Metadata.EntityField entityField, string groupName)
        {
            entityField.Attributes["Name"] = groupName;
            return entityField;
        }

        public static EntityField SetEnumType(this RalsaZo.Atlas.Common.Metadata.EntityField entityField, string enumType)
        {
            entityField.Attributes["EnumType"] = enumType;
            return entityField;
        }

        /// <summary>
        /// Set Dataset Metadata Label Attribute Value
        /// </summary>
        /// <param name="entityField"></param>
        /// <param name="name"></param>
        public static EntityField SetLabel(this RalsaZo.Atlas.Common.Metadata.EntityField entityField, string name)
        {
            entityField.Attributes["Label"] = name;
            return entityField;
        }

        /// <summary>
        /// Set Dataset Metadata HelpText Attribute Value
        /// </summary>
        /// <param name="entityField"></param>
        /// <param name="helpText"></param>
        public static EntityField SetHelpText(this RalsaZo.Atlas.Common.Metadata.EntityField entityField, string helpText)
        {
            entityField.Attributes["HelpText"] = helpText;
            return entityField;
        }

        /// <summary>
        /// Set Dataset Metadata DataSourceKey Attribute Value
        /// </summary>
        /// <param name="entityField"></param>
        /// <param name="dsKey"></param>
        public static EntityField SetDataSourceKey(this RalsaZo.Atlas.Common.Metadata.EntityField entityField, string dsKey)
        {
            entityField.Attributes["DataSourceKey"] = dsKey;
            return entityField;
        }

        /// <summary>
        /// Set Dataset Metadata Visible Attribute Value
        /// </summary>
        /// <param name="entityField"></param>
        public static EntityField SetVisible(this RalsaZo.Atlas.Common.Metadata.EntityField entityField)
        {
            // Visibility is stored as the text "Yes", not as bool text. Nothing here writes a
            // hidden value, so the attribute is either "Yes" or absent.
            entityField.Attributes["Visible"] = "Yes";
            return entityField;
        }

        /// <summary>
        /// Set Dataset Metadata DataSourceId Attribute Value
        /// </summary>
        /// <param name="axField"></param>
        /// <param name="dsId"></param>
        public static EntityField SetDataSourceId(this RalsaZo.Atlas.Common.Metadata.EntityField axField, string dsId)
        {
            axField.Attributes["DataSourceId"] = dsId;
            return axField;
        }

        public static string GetHelpText(this Field outputField)
        {
            string value;
            outputField.Attributes.TryGetValue("HelpText", out value);
            return value;
        }

        /// <summary>
        /// This Field overload writes the same "Type" key as the EntityField overload.
        /// </summary>
        public static Field SetFieldType(this Field field, string type)
        {
            field.Attributes["Type"] = type;
            return field;
        }

        public static EntityFieldGroup SetName(this RalsaZo.Atlas.Common.Metadata.EntityFieldGroup entityFieldGroup, string groupName)
        {
            entityFieldGroup.Attributes["Name"] = groupName;
            return entityFieldGroup;
        }

        /// <summary>
        /// This is not an extension method, so call it as AtlasExtensions.IsDataAreaIdField(field).
        /// It checks the Name property, not the Name attribute, ignoring case, so "DATAAREAID"
        /// matches. A null Name throws.
        /// </summary>
        public static bool IsDataAreaIdField(Field field)
        {
            return field.Name.Equals("DataAreaId", StringComparison.InvariantCultureIgnoreCase);
        }

        public static EntityRelation SetRelationName(this RalsaZo.Atlas.Common.Metadata.EntityRelation entityRelation, string relationName)
        {
            entityRelation.Attributes["Name"] = relationName;
            return entityRelation;
        }

        public static string GetRelationName(this RalsaZo.Atlas.Common.Metadata.EntityRelation entityRelation)
        {
            // This uses the indexer instead of TryGetValue, so a relation without a Name does not
            // come back as null the way the other getters do. A standard dictionary throws
            // KeyNotFoundException here.
            return entityRelation.Attributes["Name"];
        }
        /// <summary>
        /// This returns void, so unlike the other setters it ends a chain. The related table is
        /// stored under the "Table" key.
        /// </summary>
        public static void SetRelatedTableName(this RalsaZo.Atlas.Common.Metadata.EntityRelation entityField, string relatedTableName)
        {
            entityField.Attributes["Table"] = relatedTableName;
        }
        

        public static IEnumerable<IServerQuery> GetServerQueries(this ClientQuery query)
        {
            // The null-conditional check covers both a null query and a missing union, and returns
            // an empty array straight away.
            if (query?.UnionQuery == null)
                return new IServerQuery[0];
            return query.UnionQuery.GetServerQueries();
        }
        /// <summary>
        /// This is an iterator, so the null check and the flattening run only when the result is
        /// enumerated. It yields each master query's ServerQueries in master order: two masters
        /// with 2 and 1 server queries yield 3 items.
        /// </summary>
        public static IEnumerable<IServerQuery> GetServerQueries(this IUnionQuery unionQuery)
        {
            if (unionQuery != null)
                foreach (var server in unionQuery.MasterQueries.SelectMany(master => master.ServerQueries)) yield return server;
        }
        /// <summary>
        /// This is also an iterator. It goes through the ClientQuery overload, so a query without a
        /// union yields nothing.
        /// </summary>
        public static IEnumerable<DataSource> GetDataSources(this ClientQuery query)
        {
            if (query != null)
                foreach (var dataSource in query.GetServerQueries().SelectMany(server => server.DataSourcesList)) yield return dataSource;
        }

        /// <summary>
        /// Unlike the ClientQuery overload, this checks for null straight away, though the returned
        /// LINQ query is still evaluated lazily. The anonymous pair keeps the master beside each
        /// server, but only the data source is emitted. The result therefore equals every server
        /// query's DataSourcesList concatenated.
        /// </summary>
        public static IEnumerable<DataSource> GetDataSources(this IUnionQuery unionQuery)
        {
            if (unionQuery != null)
                return unionQuery.MasterQueries.SelectMany(master => master.ServerQueries, (master, server) => new { master, server })
                       .SelectMany(a => a.server.DataSourcesList, (a, dataSource) => dataSource);

            return new DataSource[0];
        }
        /// <summary>
        /// No null check is needed here, because an extension call on a null query reaches
        /// GetServerQueries, which returns an empty array. There is one entry per server query with
        /// no de-duplication, so a connection shared by two server queries appears twice.
        /// </summary>
        public static IEnumerable<IDataConnection> GetDataConnections(this ClientQuery query)
        {
            return query.GetServerQueries().Select(server => server.DataConnection);
        }
    }
}
