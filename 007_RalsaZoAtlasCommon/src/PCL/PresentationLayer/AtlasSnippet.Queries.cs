/*
 * Extension helpers that read query results row by row and build or inspect query definitions.
 * AsEnumerable drives an IQueryResult through InitReader and Read and yields one object array per
 * row. The RefersTo and Label helpers keep their values as string entries in an Attributes
 * dictionary, either on a field or on a query's data connection, and give back an empty string
 * when the entry is absent. The DataSource and IServerQuery helpers return their receiver, so
 * calls can be chained while adding filters, output fields and a connection.
 */
namespace RalsaZo.Atlas.Common.PCL.PresentationLayer
{
    using RalsaZo.Atlas.Common.PCL.Query;
    using System.Collections.Generic;
    using System.Linq;

    public static class QueryExtension
    {
        public static IEnumerable<object[]> AsEnumerable(this IQueryResult result)
        {
            // The body runs lazily, so the cursor is reset only when enumeration starts; the
            // result's own cursor is used, so reading the same result elsewhere during enumeration
            // moves the rows yielded here.
            result.InitReader();
            var columns = result.ColumnNames.ToArray(); // For consistent column order
            while (result.Read())
            {
                // Values come through GetValue, so its Time, empty-date and UTC conversions apply
                // to every element; each array follows the column order captured above.
                yield return columns.Select(result.GetValue).ToArray();
            }
        }

        public static bool HasRefersTo(this FieldString field)
        {
            return field.Attributes.ContainsKey("RefersTo");
        }

        public static string GetRefersTo(this FieldString field)
        {
            field.Attributes.TryGetValue("RefersTo", out var result);
            return result ?? "";
        }

        public static void SetRefersTo(this FieldString field, string refer)
        {
            // Removing first means a null refer clears the entry instead of storing null.
            field.Attributes.Remove("RefersTo");
            if (refer != null)
            {
                field.Attributes["RefersTo"] = refer;
            }
        }

        public static bool HasRefersTo(this IServerQuery query)
        {
            return query.DataConnection != null && query.DataConnection.Attributes.ContainsKey("RefersTo");
        }

        public static string GetRefersTo(this IServerQuery query)
        {
            string result = "";
            // With no connection or no entry, result ends up null or stays empty, and both become
            // an empty string below.
            query.DataConnection?.Attributes.TryGetValue("RefersTo", out result);
            return result ?? "";
        }

        public static string GetLabel(this IField field)
        {
            field.Attributes.TryGetValue("Label", out var result);
            return result ?? "";
        }

        public static void SetLabel(this FieldString field, string label)
        {
            field.Attributes["Label"] = label;
        }

        public static DataSource AddFilter(this DataSource dataSource, string name, string label, string criteria)
        {
            // The criteria string becomes the field's value, which GetCriteria reads back;
            // Dictionary.Add throws if a filter with the same key is already in RangeFields.
            var filter = new FieldString(criteria, dataSource, name);
            SetLabel(filter, label);
            dataSource.RangeFields.Add(filter.Key, filter);
            return dataSource;
        }

        public static DataSource AddField(this DataSource dataSource, FieldOutputField field)
        {
            dataSource.OutputFields.Add(field.Key, field);
            return dataSource;
        }

        public static FieldOutputField CreateField(this DataSource dataSource, string name, string label, System.Type type)
        {
            return FieldOutputField.Create(dataSource, name, label, TypeUtil.DataType(type));
        }

        public static DataSource CreateTable(this IServerQuery server, string name, string label, DataSourceType type = DataSourceType.Table)
        {
            // The server argument only serves as the receiver; the new data source is returned
            // without being attached to it.
            return DataSource.Create(type, name, label);
        }

        public static IServerQuery SetConnection(this IServerQuery server, string connectionName)
        {
            // Replaces any existing connection, so attributes held on the old one, such as
            // RefersTo, are dropped.
            server.DataConnection = new DataConnection { Name = connectionName };
            return server;
        }

        public static IServerQuery SetConnection(this IServerQuery server, RalsaZo.Atlas.Common.PCL.ServiceType.Service service)
        {
            server.DataConnection = new DataConnection(service);
            return server;
        }

        public static string GetCriteria(this FieldString filter)
        {
            if (filter.Value is string result)
            {
                return result;
            }
            if (filter.Value == null)
            {
                return string.Empty;
            }
            return filter.Value.ToString();
        }
    }
}
