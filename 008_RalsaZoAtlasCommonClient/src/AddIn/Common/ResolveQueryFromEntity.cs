/*
 * Copies labels and field types from entity metadata into a client query and sets the display
 * label of each exported column. ResolveQueryColumnLabels drives the process: it first runs
 * ResolveFieldTypeAndLabels on every server query of the union query, then picks a label for each
 * column, passing custom labels through ResolveColumnLabel. The entity and translation lookups
 * come in as delegates.
 */
using System;
using System.Linq;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.Common
{
    public static class ResolveQueryFromEntity
    {
        /// <summary>
        /// Fetch the data to resolve in an externally defined way
        /// </summary>
        /// <param name="connectionName"></param>
        /// <param name="label">The string to be resolved</param>
        /// <param name="language">language</param>
        /// <returns>Resolved string</returns>
        public delegate string GetLabelByLanguageDelegate(string connectionName, string label, string language);

        /// <summary>
        /// Update field type and label from entity to the server query field
        /// </summary>
        /// <param name="serverQuery"></param>
        /// <param name="getEntity"></param>
        /// <param name="isConnectionExists"></param>
        public static void ResolveFieldTypeAndLabels(IServerQuery serverQuery, GetEntityByNameDelegate getEntity, Func<string, bool> isConnectionExists)
        {
            var connectionName = serverQuery.DataConnection.Name;
            foreach (var dataSource in serverQuery.DataSourcesList)
            {
                // Each data source must resolve to an entity. A miss throws, with a message naming
                // the connection when isConnectionExists reports it absent, and otherwise naming
                // the data source.
                var entity = getEntity(connectionName, dataSource.Name);
                if (entity == null)
                {
                    if (!isConnectionExists(connectionName))
                    {
                        throw new Exception($"Connection '{connectionName}' does not exist");
                    }
                    
                    throw new Exception(
                        $"Failed to find '{dataSource.Name}' in connection '{connectionName}'"
                    );
                }
                
            
                foreach (var outputField in dataSource.OutputFields.Values)
                {
                    // Output fields that the entity does not list keep their label and type; a
                    // matched field with an empty label falls back to the field name.
                    if (entity.Fields.TryGetValue(outputField.Name, out var field))
                    {
                        var label = field.GetLabel();
                        outputField.Label = string.IsNullOrEmpty(label) ? outputField.Name : label;
                        outputField.Type = field.GetFieldType();
                    }
                }
            }
        }

        /// <summary>
        ///     Resolve exported column label
        /// </summary>
        /// <param name="connectionName"></param>
        /// <param name="customLabel"></param>
        /// <param name="getLabelByLanguage"></param>
        /// <returns></returns>
        public static string ResolveColumnLabel(string connectionName, string customLabel,
            GetLabelByLanguageDelegate getLabelByLanguage)
        {
            string label;

            // A null label is treated as empty and is therefore returned as the empty string.
            var customLabelStr = customLabel ?? string.Empty;
            if (customLabelStr.StartsWith("@"))
            {
                //Translated value
                try
                {
                    // Any exception from the lookup is swallowed, and the text itself, "@"
                    // included, becomes the label: "@Total" stays "@Total".
                    label = getLabelByLanguage(connectionName, customLabelStr, string.Empty);
                }
                catch
                {
                    label = customLabelStr;
                }
            }
            else
            {
                //Literal value
                label = customLabelStr;
            }

            return label;
        }

        public static void ResolveQueryColumnLabels(ClientQuery query, GetEntityByNameDelegate entityByName, ResolveQueryFromEntity.GetLabelByLanguageDelegate getLabelByLanguage, Func<string, bool> isConnectionExists)
        {
            try
            {
                var unionQuery = query?.UnionQuery;
                // A null query, or one without a union query, leaves all labels unchanged.
                if (unionQuery == null) return;
                
                // Any entity lookup failure here aborts the whole method before any column label
                // is set.
                foreach (var serverQuery in unionQuery.MasterQueries.SelectMany(master => master.ServerQueries))
                {
                    ResolveFieldTypeAndLabels(serverQuery, entityByName, isConnectionExists);
                }

                // Resolve exported column label
                foreach (var column in unionQuery.Columns)
                {
                    string label;
                    var customLabel = column.CustomLabel;

                    if (string.IsNullOrEmpty(customLabel))
                    {
                        // Without a custom label, a field column takes its field's label and any
                        // other column keeps its current Label.
                        if (column is FieldColumn)
                        {
                            label = ((FieldColumn) column).Field.Label;
                        }
                        else
                        {
                            label = column.Label;
                        }
                    }
                    else
                    {
                        //some header labels might have the names of entity, field or list columns to be resolved.
                        var serverQuery =
                            unionQuery.MasterQueries.SelectMany(master => master.ServerQueries).First();
                        if (column is FieldColumn)
                        {
                            serverQuery = ((FieldColumn) column).ServerQuery ?? serverQuery;
                        }

                        // The connection comes from the column's own server query when it is a
                        // field column that has one, and otherwise from the first server query of
                        // the union. First throws when there is none, and that error is wrapped
                        // like any other.
                        label = ResolveQueryFromEntity.ResolveColumnLabel(serverQuery.DataConnection.Name, customLabel,
                            getLabelByLanguage);
                    }

                    column.Label = label;
                }
            }
            catch (Exception e)
            {
                // Every failure, including the entity lookup exceptions above, is rethrown with
                // this message and the original as the inner exception.
                throw new Exception("Could not update column labels", e);
            }
        }

    }

}
