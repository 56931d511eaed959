/*
 * Stand-in for the local Atlas client service, the outside program the add-in reaches through
 * ClientServiceResilientProxy (IAtlasClientService over a named pipe). It serves the members the
 * add-in's jobs call from the demo data set in DemoData.xml: its tables are loaded into an
 * in-memory SQLite database, queries are built by 007's AtlasQueryBuilder from their fields and
 * filters and run there, and uploads write into the same tables. Its licence is an unlicensed one
 * (no designer capability, upload disabled). Every other member throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Client;
using RalsaZo.Atlas.Common.Config;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.LicensingUtilities;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Client;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.PCL.ServiceType;
using RalsaZo.Atlas.Common.Query;
using RalsaZo.Atlas.Common.SQLite;
using RalsaZo.Atlas.Contracts.Contract;

namespace ClientServiceStandIn
{
    public class DemoClientService : IAtlasClientService, IAtlasQueryBuilderCallback
    {
        private const string Db = "main";
        private readonly object _lock = new object();
        private readonly SQLiteConnection _db;
        private readonly XElement _data;
        private readonly ClientConfig _config;
        private readonly Dictionary<string, string> _labels;
        private string _language;

        /// <summary>
        /// savedQueriesPath becomes the client configuration's private saved-queries folder (the
        /// add-in's workspaces live under it); dataFile defaults to DemoData.xml beside this assembly.
        /// </summary>
        public DemoClientService(string savedQueriesPath, string dataFile = null)
        {
            _data = XDocument.Load(dataFile ?? Path.Combine(Path.GetDirectoryName(typeof(DemoClientService).Assembly.Location), "DemoData.xml")).Root;
            _language = (string)_data.Attribute("language");
            _labels = _data.Elements("Label").ToDictionary(l => (string)l.Attribute("id"), l => l.Value);
            _config = new ClientConfig { PrivateSavedQueriesPath = savedQueriesPath, UserLanguage = _language };
            _db = DBHelper.GetOpenConnection(SQLiteUtility.CreateConnection("Data Source=:memory:"));
            foreach (var table in _data.Elements("Table"))
            {
                var entity = BuildTable(table);
                Execute(DBHelper.BuildCreateTableSql(Db, entity.GetName(), entity), null);
                foreach (var row in table.Elements("Row"))
                {
                    Insert(entity, row.Attributes().ToDictionary(a => a.Name.LocalName, a => (object)a.Value));
                }
            }
        }

        // ---- start ----

        public string UserLanguage(string userLanguage = null)
        {
            if (!string.IsNullOrEmpty(userLanguage))
            {
                _language = _config.UserLanguage = userLanguage;
            }
            return _language;
        }

        /// <summary>Labels exist in the data set's language only; unknown ids are left out.</summary>
        public Dictionary<string, string> GetLabelsByLanguage(string connectionName, List<string> labelIdentifier, string language)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(language) || string.Equals(language, (string)_data.Attribute("language"), StringComparison.OrdinalIgnoreCase))
            {
                foreach (var id in labelIdentifier.Where(id => id != null && _labels.ContainsKey(id)))
                {
                    result[id] = _labels[id];
                }
            }
            return result;
        }

        /// <summary>No licence is held here: a non-designer capability with uploads disabled.</summary>
        public License GetLicense()
        {
            return new License { LicenseCapabilities = LicenseCapabilities.Standard, DisableUpload = true, Enabled = false, ErrorMsg = "No licence activated" };
        }

        public ClientConfig GetClientConfig() => _config;

        // ---- metadata ----

        public IList<Service> DataConnections()
        {
            return _data.Elements("Connection").Select(c => (Service)new ODataService
            {
                Id = (Guid)c.Attribute("id"),
                Name = (string)c.Attribute("name"),
                InstanceName = (string)c.Attribute("name"),
                DataPlatform = DataPlatform.OData,
                EnableUpload = (bool?)c.Attribute("upload") ?? false,
            }).ToList();
        }

        public Service GetDataConnection(string connectionName)
        {
            return DataConnections().FirstOrDefault(s => s.AreEqual(connectionName));
        }

        public bool IsLoggedOn() => true;

        public Entity EntityByName(string connectionName, string aotName) => Entity(connectionName, aotName, false);

        public Entity Entity(string connectionName, string tableName, bool refresh)
        {
            var table = Table(connectionName, tableName);
            return table == null ? null : BuildTable(table);
        }

        /// <summary>Names and labels only, as a table list carries no fields.</summary>
        public List<Entity> EntityList(string connectionName)
        {
            CheckConnection(connectionName);
            return _data.Elements("Table").Select(t => new Entity { DsType = DataSourceType.Table, PropertiesOnly = true }
                .SetName((string)t.Attribute("name")).SetLabel(Label((string)t.Attribute("label")))).ToList();
        }

        /// <summary>
        /// The table a field's values come from: the table of the field's extended data type.
        /// </summary>
        public Entity MainTable(string connectionName, string tableName, string fieldName)
        {
            var field = Table(connectionName, tableName)?.Elements("Field").FirstOrDefault(f => Is(f, fieldName));
            var type = _data.Elements("Type").FirstOrDefault(t => Is(t, (string)field?.Attribute("edt")));
            return type == null ? null : Entity(connectionName, (string)type.Attribute("table"), false);
        }

        // ---- lookups and queries ----

        public int EnumNameToId(string connectionName, string enumName)
        {
            CheckConnection(connectionName);
            return (int)Named("Enum", enumName).Attribute("id");
        }

        public Entity Enum(string connectionName, int enumId)
        {
            CheckConnection(connectionName);
            var element = _data.Elements("Enum").FirstOrDefault(e => (int)e.Attribute("id") == enumId);
            if (element == null)
            {
                return null;
            }
            var entity = new Entity { DsType = DataSourceType.Enum, Id = enumId }.SetName((string)element.Attribute("name"));
            foreach (var value in element.Elements("Value"))
            {
                var field = new EntityField { Id = (int)value.Attribute("id") }.SetName((string)value.Attribute("name")).SetLabel(Label((string)value.Attribute("label")));
                field.Attributes["Value"] = (string)value.Attribute("id");
                entity.AddField(field);
            }
            return entity;
        }

        public int TypeNameToId(string connectionName, string typeName)
        {
            CheckConnection(connectionName);
            return (int)Named("Type", typeName).Attribute("id");
        }

        /// <summary>An extended data type relates its values to one field of its main table.</summary>
        public Entity ExtendedDataType(string connectionName, int edtId)
        {
            CheckConnection(connectionName);
            var element = _data.Elements("Type").FirstOrDefault(e => (int)e.Attribute("id") == edtId);
            if (element == null)
            {
                return null;
            }
            var entity = new Entity { Id = edtId }.SetName((string)element.Attribute("name"));
            var relation = new EntityRelation { FieldRelationships = new List<FieldRelationship>() };
            relation.Attributes["Table"] = (string)element.Attribute("table");
            relation.Attributes["RelatedField"] = (string)element.Attribute("field");
            entity.Relations.Add(relation);
            return entity;
        }

        /// <summary>Values are matched by enum value name or label; an unknown value throws.</summary>
        public List<int> ResolveEnum(string connectionName, List<string> enumValue, string enumType)
        {
            var values = Enum(connectionName, EnumNameToId(connectionName, enumType)).Fields.Values;
            return enumValue.Select(v => values.FirstOrDefault(f => Is(f.GetName(), v) || Is(f.GetLabel(), v))?.Id
                ?? throw new ArgumentException($"'{v}' is not a value of enum '{enumType}'")).ToList();
        }

        public IQueryResult RunUnionQuery(IUnionQuery query, bool resolveEnum)
        {
            return new QueryResult(query, query.MasterQueries.Select(master => RunQuery(master, resolveEnum)).ToList());
        }

        /// <summary>
        /// Each server query is run on its own; its rows fill the master query's columns that read
        /// its fields, and rows of further server queries are appended.
        /// </summary>
        public IQueryResult RunQuery(IMasterQuery query, bool resolveEnum)
        {
            var result = new QueryResult(query);
            foreach (var server in query.ServerQueries)
            {
                var columns = query.Columns.OfType<FieldColumn>().Where(c => (c.ServerQuery ?? server) == server).ToList();
                foreach (var row in Select(server, resolveEnum))
                {
                    result.Next();
                    foreach (var column in columns)
                    {
                        row.TryGetValue(column.Field.Key, out var value);
                        result.Add(column.ColumnIndex.ToString(), value);
                    }
                }
            }
            result.InitReader();
            return result;
        }

        // ---- upload ----

        public ConnectionSettings GetConnectionSettings() => new ConnectionSettings();

        /// <summary>
        /// Writes each block into its server query's primary table: Replace empties the table first,
        /// Update changes the rows whose unique fields match (a missing one is an error), any other
        /// type inserts. Problems are logged per record rather than thrown.
        /// </summary>
        public List<TransactionLog> UploadData(List<IQueryResult> data)
        {
            var logs = new List<TransactionLog>();
            foreach (var block in data)
            {
                var log = new TransactionLog();
                logs.Add(log);
                var server = block.ServerQuery;
                var entity = EntityByName(server.DataConnection?.Name, server.PrimaryDataSource.Name);
                if (entity == null)
                {
                    log.AddErrorMessage(0, $"Table '{server.PrimaryDataSource.Name}' not found");
                    continue;
                }
                if (server.QueryType == QueryType.Replace)
                {
                    log.DeletedRecords = Execute($"DELETE FROM [{entity.GetName()}]", null);
                }
                block.InitReader();
                while (block.Read())
                {
                    var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    foreach (var key in block.ColumnNames)
                    {
                        var name = server.GetField(key)?.Name ?? key;
                        if (entity.Fields.ContainsKey(name))
                        {
                            values[name] = block.GetValue(key);
                        }
                    }
                    try
                    {
                        if (server.QueryType == QueryType.Update)
                        {
                            if (Update(entity, values) == 0)
                            {
                                log.AddErrorMessage(block.Index, "No record found to update");
                            }
                            else
                            {
                                log.UpdatedRecords++;
                            }
                        }
                        else
                        {
                            Insert(entity, values);
                            log.InsertedRecords++;
                        }
                    }
                    catch (Exception e)
                    {
                        log.AddErrorMessage(block.Index, e.Message);
                    }
                }
            }
            return logs;
        }

        // ---- query builder callback ----

        public Entity GetEntity(string name) => BuildTable(Named("Table", name));

        public EntityRelation GetEntityRelation(string tableName, string relationName)
        {
            return GetEntity(tableName).Relations.FirstOrDefault(r => r.Attributes.TryGetValue("Name", out var n) && Is(n, relationName));
        }

        // ---- data set ----

        private static bool Is(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        private static bool Is(XElement element, string name) => Is((string)element.Attribute("name"), name);

        private XElement Named(string kind, string name)
        {
            return _data.Elements(kind).FirstOrDefault(e => Is(e, name)) ?? throw new KeyNotFoundException($"{kind} '{name}' not found");
        }

        private void CheckConnection(string connectionName)
        {
            if (GetDataConnection(connectionName) == null)
            {
                throw new FaultException($"Data connection '{connectionName}' does not exist");
            }
        }

        private XElement Table(string connectionName, string tableName)
        {
            CheckConnection(connectionName);
            return _data.Elements("Table").FirstOrDefault(t => Is(t, tableName));
        }

        private string Label(string text) => text != null && _labels.TryGetValue(text, out var label) ? label : text;

        /// <summary>A fresh entity per call, as a service answer would be.</summary>
        private Entity BuildTable(XElement table)
        {
            var entity = new Entity { DsType = DataSourceType.Table, Id = table.ElementsBeforeSelf("Table").Count() + 1 }
                .SetName((string)table.Attribute("name")).SetLabel(Label((string)table.Attribute("label")));
            var id = 0;
            foreach (var f in table.Elements("Field"))
            {
                var field = new EntityField { Id = ++id }.SetName((string)f.Attribute("name")).SetFieldType((string)f.Attribute("type"))
                    .SetLabel(Label((string)f.Attribute("label"))).SetDataSourceKey(entity.Key).SetUnique((bool?)f.Attribute("unique") ?? false);
                if (f.Attribute("enum") != null) field.SetEnumType((string)f.Attribute("enum"));
                if (f.Attribute("edt") != null) field.Attributes["ExtendedDataType"] = (string)f.Attribute("edt");
                entity.AddField(field);
                entity.FieldsNameToId[field.GetName()] = id;
            }
            return entity;
        }

        /// <summary>Missing values get the type's empty value, as every column is NOT NULL.</summary>
        private void Insert(Entity entity, Dictionary<string, object> values)
        {
            var map = new Dictionary<string, string>();
            var parameters = new Dictionary<string, object>();
            foreach (var field in entity.Fields.Values)
            {
                values.TryGetValue(field.GetName(), out var value);
                map[field.GetName()] = "p" + map.Count;
                parameters["p" + parameters.Count] = ToDb(field, value);
            }
            Execute(DBHelper.BuildInsertIntoTableSql(Db, entity.GetName(), map), parameters);
        }

        private int Update(Entity entity, Dictionary<string, object> values)
        {
            var keys = entity.GetUniqueFields().Select(f => f.GetName()).ToList();
            var set = values.Keys.Where(k => !keys.Contains(k, StringComparer.OrdinalIgnoreCase)).ToList();
            if (!keys.Any() || keys.Any(k => !values.ContainsKey(k)) || !set.Any())
            {
                throw new InvalidOperationException("An update needs the table's unique fields and at least one other field");
            }
            var parameters = values.ToDictionary(v => "@" + v.Key, v => ToDb(entity.Fields[v.Key], v.Value));
            var sql = $"UPDATE [{entity.GetName()}] SET {string.Join(", ", set.Select(s => $"[{s}] = @{s}"))} WHERE {string.Join(" AND ", keys.Select(k => $"[{k}] = @{k}"))}";
            return Execute(sql, parameters);
        }

        private static object ToDb(EntityField field, object value)
        {
            var type = field.GetFieldType();
            if (value == null || value as string == string.Empty && type != "String" && type != "Enum")
            {
                return type == "String" || type == "Enum" ? (object)string.Empty : type == "DateTime" || type == "Date" ? (object)new DateTime(1900, 1, 1) : 0;
            }
            switch (type)
            {
                case "Integer": return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case "Int64": return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case "Real": return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case "Date":
                case "DateTime": return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private int Execute(string sql, Dictionary<string, object> parameters)
        {
            lock (_lock)
            {
                using (var cmd = _db.CreateCommand())
                {
                    cmd.CommandText = sql;
                    foreach (var p in parameters ?? new Dictionary<string, object>())
                        cmd.Parameters.AddWithValue(p.Key, p.Value);
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Rows of one server query keyed by output field key, read in the order the builder selects
        /// them (every output field of every data source).
        /// </summary>
        private List<Dictionary<string, object>> Select(IServerQuery server, bool resolveEnum)
        {
            CheckConnection(server.DataConnection?.Name);
            var parameters = new Dictionary<string, string>();
            var sql = new AtlasQueryBuilder(this, Db).BuildQuerySqlStatement(server, parameters);
            var fields = server.Fields;
            var rows = new List<Dictionary<string, object>>();
            lock (_lock)
            {
                using (var cmd = _db.CreateCommand())
                {
                    cmd.CommandText = sql;
                    foreach (var p in parameters)
                        cmd.Parameters.AddWithValue(p.Key, p.Value);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new Dictionary<string, object>();
                            for (var i = 0; i < fields.Count; i++)
                            {
                                row[fields[i].Key] = FromDb(fields[i], reader.GetValue(i), resolveEnum);
                            }
                            rows.Add(row);
                        }
                    }
                }
            }
            return rows;
        }

        private object FromDb(FieldOutputField field, object value, bool resolveEnum)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            var entityField = GetEntity(field.DsName).Fields.TryGetValue(field.Name, out var f) ? f : null;
            var type = field.Aggregation == Aggregation.Count ? "Integer" : entityField?.GetFieldType() ?? field.GetComputedType();
            switch (type)
            {
                case "Integer": return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case "Int64": return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case "Real": return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case "Date":
                case "DateTime": return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                case "Enum" when resolveEnum:
                    var values = Named("Enum", entityField.Attributes["EnumType"]).Elements("Value");
                    return Label((string)values.FirstOrDefault(v => Is(v, (string)value))?.Attribute("label")) ?? value;
                default: return value;
            }
        }

        // ---- not served by this stand-in ----

        public Dictionary<Guid, LogonResult> Logon(CultureInfo locale, ApplicationConfig applicationConfig, ClientConfig clientConfig) => throw new NotSupportedException();
        public LogonResult LogonService(Service service, ServicesLogonDetails servicesLogonDetails) => throw new NotSupportedException();
        public string GetLabelByLanguage(string labelIdentifier, string language) => throw new NotSupportedException();
        public double BalanceUnion(IUnionQuery query, string formula) => throw new NotSupportedException();
        public List<Entity> EntitySearch(string connectionName, string criteria) => throw new NotSupportedException();
        public List<Entity> EnumList(string connectionName) => throw new NotSupportedException();
        public List<Entity> ExtendedDataTypesList(string connectionName) => throw new NotSupportedException();
        public Entity View(string connectionName, string viewName, bool refresh) => throw new NotSupportedException();
        public string FieldNameToLabel(string connectionName, DataSource dataSource, string fieldName) => throw new NotSupportedException();
        public string FieldNameToType(string connectionName, DataSource dataSource, string fieldName) => throw new NotSupportedException();
        public int EnumValueNameToId(string connectionName, string enumName, string enumValueName) => throw new NotSupportedException();
        public Dictionary<string, string> LabelSearch(string connectionName, string language, string searchCriteria) => throw new NotSupportedException();
        public Entity EntityDataSourceGet(string connectionName, DataSource dataSource) => throw new NotSupportedException();
        public string TableUnion(IUnionQuery unionQuery, string formula) => throw new NotSupportedException();
        public IQueryResult GetDateInterval(string connectionName, string dataAreaId) => throw new NotSupportedException();
        public IQueryResult GetDateIntervalWithNewSystemDate(string connectionName, string dataAreaId, DateTime systemDate) => throw new NotSupportedException();
        public DateTime GetSystemDate(string connectionName) => throw new NotSupportedException();
        public void SetSystemDate(string connectionName, DateTime systemDate) => throw new NotSupportedException();
        public void Logoff() => throw new NotSupportedException();
        public bool LogoffServerServiceConnection(Guid serviceId) => throw new NotSupportedException();
        public TransactionLog PerformClientSideValidation(IQueryResult data) => throw new NotSupportedException();
        public string GetDataPlatforms() => throw new NotSupportedException();
        public DataPlatform GetDataPlatform(string connectionName) => throw new NotSupportedException();
        public string GetShortDatePattern(string connectionName) => throw new NotSupportedException();
        public string GetServerVersionNumber() => throw new NotSupportedException();
        public ApplicationConfig GetApplicationConfig() => throw new NotSupportedException();
        public bool IsEndPointRunning() => throw new NotSupportedException();
        public string GetAtlasRibbonText() => throw new NotSupportedException();
        public IList<RunQueryResult> RunFormulaBatch(IList<IUnionQuery> queries, IList<string> formulas) => throw new NotSupportedException();
    }
}
