/*
 * Loads the candidate values for one field of one table on a connection, shows them as selectable
 * rows, and reports the chosen values as one comma-separated string through a callback. The view
 * model owns an ordered list of ILookupRule objects. Initialize resolves the entity and field on a
 * background task, hands the view model to the first rule that applies, and that rule builds and
 * runs a query through CreateQuery, GetReturnColumns and BuildResult. A continuation on the UI
 * scheduler turns the returned table into LookupRow items and pre-selects the earlier values.
 * Initialize must run before DataRows has content, and the rules read Entity and EntityField,
 * which Initialize sets first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.ServiceModel.Configuration;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.CommonClient.WPF;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Panes.Builders.FieldLookup
{
    /// <summary>
    /// View model behind the pick list; its public helpers are also the toolkit the lookup rules
    /// use to build and run their queries.
    /// </summary>
    public class FieldLookupViewModel : ViewModelBase
    {
        private bool _isBusy;
        public bool IsBusy { get => _isBusy; set => Set(() => IsBusy, ref _isBusy, value); }

        /// <summary>
        /// Table returned by the chosen rule; setting it through Result rebuilds DataRows.
        /// </summary>
        private DataTable _result = null;
        private readonly IAtlasController _atlas;
        private readonly string _company;
        private readonly string _connection;
        /// <summary>
        /// Stays null when the connection has no service or the service lookup throws;
        /// Ax7CompanyLookup reads it through Platform.
        /// </summary>
        private readonly DataPlatform? _platform = null;
        private readonly string _tableName;
        private readonly string _fieldName;
        private readonly Action<string> _callback;
        /// <summary>
        /// Order matters: Initialize takes the first rule whose IsApply returns true, and
        /// FieldLookup always applies, so it is the fallback and must stay last.
        /// </summary>
        private readonly List<ILookupRule> _rules = new List<ILookupRule>();
        /// <summary>
        /// Bound rows; one instance is kept and refilled in place, so bindings never need to
        /// re-attach.
        /// </summary>
        private readonly ObservableCollection<LookupRow> _dataRows = new ObservableCollection<LookupRow>();

        public FieldLookupViewModel(IAtlasController atlas, string company, string connection, string tableName,
            string fieldName, Action<string> callback)
        {
            // Stays true until the continuation in Initialize clears it, including when the lookup
            // fails.
            IsBusy = true;
            try {
                // A failure here, including a null atlas as in Sample, is logged and swallowed so
                // construction still completes with Platform null.
                var svc = atlas.GetService(connection);
                if (svc != null) {
                    _platform = svc.DataPlatform;
                }
            }
            catch (Exception e) {
                AtlasEventLog.Write("Unexpected atlas error when loading services", e);
            }

            _callback = callback;
            _fieldName = fieldName;
            _tableName = tableName;
            _connection = connection;
            // A null company is stored as an empty string so callers never see null.
            _company = company ?? String.Empty;
            _atlas = atlas;

            // Specific rules come before general ones; see the note on _rules.
            _rules.Add(new EnumLookup());
            _rules.Add(new DateIntervalLookup());
            _rules.Add(new AxCompanyLookup());
            _rules.Add(new Ax7CompanyLookup());
            _rules.Add(new LedgerDimensionLookup());
            _rules.Add(new MainTableLookup());
            _rules.Add(new FieldLookup());
        }

        /// <summary>
        /// When true, SelectCommand keeps at most one row selected.
        /// </summary>
        public bool IsSingleSelect { get; set; }

        /// <summary>
        /// Starts the lookup and returns at once; DataRows fills in later on the UI thread.
        /// lastSelection is the earlier criterion text used to pre-select rows.
        /// </summary>
        public Task Initialize(string lastSelection)
        {
            // Created on the calling thread and disposed in the continuation, so it spans the
            // whole background lookup.
            var busy = new BusyCursor();

            // Runs off the UI thread because the entity lookup, rule tests and query can all go to
            // the server.
            return Task.Factory.StartNew(() => {
                Entity = Atlas.EntityByName(Connection, TableName);
                EntityField = Entity.Fields[FieldName];
                // Entity and EntityField are set just above because the rule tests and lookups
                // read them from this view model.
                return _rules.First(item => item.IsApply(this)).RunLookup(this);
            }, CancellationToken.None, TaskCreationOptions.AttachedToParent, TaskScheduler.Default)
                .ContinueWith(task => {
                    // Disposes the busy cursor once and nulls the local.
                    if (busy != null) {
                        busy.Dispose();
                        busy = null;
                    }

                    // Any exception from the entity lookup, a rule test or the query ends here;
                    // Result becomes null, leaving an empty list with no error shown.
                    if (task.Exception != null) {
                        Result = null;
                    }
                    else {
                        Result = task.Result;

                        // For example "1001,1003" selects the rows titled 1001 and 1003. A null or
                        // empty selection splits to one empty string, which matches nothing
                        // because rows with empty titles are dropped in Result.
                        var selection = (lastSelection ?? String.Empty).Split(',');
                        foreach (var item in DataRows.Where(r => selection.Contains(r.Title))) {
                            item.IsSelected = true;
                        }
                    }

                    IsBusy = false;
                }, CancellationToken.None, TaskContinuationOptions.AttachedToParent, Atlas.Core.GetUIScheduler());
        }

        /// <summary>
        /// The setter rebuilds DataRows: the first column of each row becomes the Title and the
        /// rest go to Data; rows whose title is null or empty are left out.
        /// </summary>
        private DataTable Result {
            get { return _result; }
            set {
                Set(() => Result, ref _result, value);

                // Clearing first means a null result leaves an empty list rather than stale rows.
                DataRows.Clear();
                if (Result != null) {
                    // Because Title comes from the first column, that column's value is what is
                    // written back to the criterion.
                    DataRows.AddRange(Result.AsEnumerable().Select(row => new LookupRow(row.ItemArray))
                        .Where(r => !String.IsNullOrEmpty(r.Title)));
                }
            }
        }

        public string FieldName {
            get { return _fieldName; }
        }

        public string TableName {
            get { return _tableName; }
        }

        public string Connection {
            get { return _connection; }
        }

        public string Company {
            get { return _company; }
        }

        public IAtlasController Atlas {
            get { return _atlas; }
        }

        /// <summary>
        /// Set by Initialize on the background task before any rule runs.
        /// </summary>
        public Entity Entity { get; set; }
        public EntityField EntityField {
            get; set;
        }

        public ObservableCollection<LookupRow> DataRows {
            get { return _dataRows; }
        }

        /// <summary>
        /// Copies a query result into a DataTable with one string column per lookup column, keeping
        /// only the first of any rows whose values join to the same text.
        /// </summary>
        public DataTable BuildResult(IQueryResult result, List<LookupColumn> lookupColumns)
        {
            var dataTable = new DataTable();
            foreach (var column in lookupColumns) {
                dataTable.Columns.Add(new DataColumn(column.Name));
            }

            // Duplicates are found by joining each row's values with "_": two rows ["1001","A"]
            // both give "1001_A", so one is kept. This is how FieldLookup reduces a column to its
            // distinct values.
            foreach (var row in EnumerateResult(result).GroupBy(r => String.Join("_", r)).Select(g => g.First())) {
                var dataRow = dataTable.NewRow();
                dataRow.ItemArray = row;
                dataTable.Rows.Add(dataRow);
            }

            return dataTable;
        }

        /// <summary>
        /// Yields rows lazily, each as an array of values in ColumnNames order; the reader is read
        /// only while BuildResult enumerates.
        /// </summary>
        private IEnumerable<object[]> EnumerateResult(IQueryResult result)
        {
            // The reader is initialised before the first Read call.
            result.InitReader();
            while (result.Read()) {
                yield return result.ColumnNames.Select(c => result.GetValue(c)).ToArray();
            }
        }

        /// <summary>
        /// Builds a one-table query: a union query holding one master query, which holds one server
        /// query over the entity, with each lookup column output as a string.
        /// </summary>
        public UnionQuery CreateQuery(Entity entity, List<LookupColumn> columns)
        {
            var query = new UnionQuery();

            // The master query is registered with the union before any columns are added.
            var mq = new MasterQuery(false);
            var sq = new ServerQuery();
            mq.AddServerQuery(sq);
            query.AddMasterQuery(mq);

            // The data source is created from the entity's type, name and label, and the query
            // runs on this view model's connection.
            var ds = DataSource.Create(entity.DsType, entity.GetName(), entity.GetLabel(), -1);
            sq.AddDataSource(ds);
            sq.DataConnection = new DataConnection {Name = Connection};

            // Each column is added to both the master query and the union query so it appears in
            // the result, in the order of columns.
            foreach (var c in columns) {
                var outputField = FieldOutputField.Create(null, c.Name, c.Label, ds, "String");
                ds.OutputFields.Add(outputField.Key, outputField);
                var col = FieldColumn.Create(sq, outputField, mq.Columns.Count);
                mq.Columns.Add(col);
                query.Columns.Add(col);
            }

            // References are resolved after all data sources and fields exist; the rules then add
            // their range filters to the built query.
            Atlas.Core.GetReferenceResolver().ResolveServerQuery(sq, false);

            return query;
        }

        /// <summary>
        /// Appends the columns to show for an entity to the caller's list, trying three sources in
        /// turn and stopping at the first that yields any.
        /// </summary>
        public void GetReturnColumns(Entity entity, List<LookupColumn> columns)
        {
            EntityFieldGroup group;
            // First choice is the fields of the entity's AutoLookup group.
            if (entity.Groups.TryGetValue("AutoLookup", out group)) {
                columns.AddRange(group.Fields.Select(f => entity.Fields[f.Key])
                    .Select(f => new LookupColumn(f.GetName(), f.GetLabel())));
            }

            // Second choice is the fields named by the TitleField1 and TitleField2 attributes,
            // skipping missing or empty names.
            if (!columns.Any()) {
                string f1;
                entity.Attributes.TryGetValue("TitleField1", out f1);
                string f2;
                entity.Attributes.TryGetValue("TitleField2", out f2);

                columns.AddRange(new[] {f1, f2}.Where(f => !String.IsNullOrEmpty(f)).Select(name => entity.Fields[name])
                    .Select(f => new LookupColumn(f.GetName(), f.GetLabel())));
            }

            // Last resort is the entity's first two fields in dictionary order.
            if (!columns.Any()) {
                columns.AddRange(entity.Fields.Values.Take(2).Select(f => new LookupColumn(f.GetName(), f.GetLabel())));
            }
        }

        /// <summary>
        /// Each read returns a new command; it toggles the clicked row and then reports the whole
        /// selection.
        /// </summary>
        public RelayCommand<LookupRow> SelectCommand {
            get {
                return new RelayCommand<LookupRow>(row => {
                    row.IsSelected = !row.IsSelected;
                    // In single-select mode, selecting a row clears every other selected row;
                    // deselecting touches nothing else.
                    if (IsSingleSelect && row.IsSelected) {
                        foreach (var r in DataRows.Where(r => r != row && r.IsSelected).ToArray()) {
                            r.IsSelected = false;
                        }
                    }

                    // Reports the titles of all selected rows in list order, for example rows 1001
                    // and 1003 give "1001,1003"; with nothing selected it reports an empty string.
                    _callback(String.Join(",", DataRows.Where(r => r.IsSelected).Select(r => r.Title)));
                });
            }
        }

        /// <summary>
        /// Design-time instance with six fixed rows and no connection.
        /// </summary>
        public static FieldLookupViewModel Sample {
            get {
                // With a null atlas the service lookup in the constructor throws and is logged, so
                // this still returns a usable instance.
                var vm = new FieldLookupViewModel(null, null, null, null, null, null);
                vm.DataRows.Add(new LookupRow(new string[] {"1001", "Customer 1001"}));
                vm.DataRows.Add(new LookupRow(new string[] {"1002", "Customer 1002"}));
                vm.DataRows.Add(new LookupRow(new string[] {"1003", "Customer 1003"}));
                vm.DataRows.Add(new LookupRow(new string[] {"1004", "Customer 1004"}));
                vm.DataRows.Add(new LookupRow(new string[] {"1005", "Customer 1005"}));
                vm.DataRows.Add(new LookupRow(new string[] {"1006", "Customer 1006"}));
                return vm;
            }
        }

        public DataPlatform? Platform => _platform;

        /// <summary>
        /// Creates a lookup for a filter whose callback writes the joined selection straight into
        /// filter.Criteria.
        /// </summary>
        public static FieldLookupViewModel CreateForFilter(IAtlasController atlas, string company,
            NewFilter filter)
        {
            var vm = new FieldLookupViewModel(atlas, company, filter.DataSource.ServerQueryVm.ConnectionName,
                filter.DataSource.Name, filter.Name, val => {
                    filter.Criteria = val;
                });

            // Not awaited: the view model is returned while the lookup is still running, and the
            // filter's current criteria pick the rows to pre-select.
            vm.Initialize(filter.Criteria);
            return vm;
        }
    }

    /// <summary>
    /// One selectable value: Title is the value written to the criterion, Data holds the remaining
    /// display columns.
    /// </summary>
    public class LookupRow : ViewModelBase
    {
        private readonly string _title;

        private bool _isSelected;

        public bool IsSelected {
            get { return _isSelected; }
            set { Set(() => IsSelected, ref _isSelected, value); }
        }

        public LookupRow(object[] data)
        {
            // A null first value gives an empty title, which Result then drops; an empty array
            // makes First throw.
            _title = (data.First() ?? "").ToString();
            Data = data.Skip(1).ToArray();
        }

        public object[] Data { get; set; }

        public string Title {
            get { return _title; }
        }
    }

    /// <summary>
    /// Name is the data source field queried and Label its display caption.
    /// </summary>
    public class LookupColumn
    {
        private readonly string _name;
        private readonly string _label;


        public LookupColumn(string name, string label)
        {
            _label = label;
            _name = name;
        }

        public string Name {
            get { return _name; }
        }

        public string Label {
            get { return _label; }
        }

        public bool IsReturn { get; set; }
    }

    /// <summary>
    /// Lists companies from the dataArea table with id and name columns.
    /// </summary>
    public class AxCompanyLookup : ILookupRule
    {
        /// <summary>
        /// Returns false, so Initialize moves past this rule to the next in order.
        /// </summary>
        public bool IsApply(FieldLookupViewModel context)
        {
            return false;
        }

        public DataTable RunLookup(FieldLookupViewModel context)
        {
            var atlas = context.Atlas;
            var columns = new List<LookupColumn>();
            const string idTitleKey = "@LBL77";
            const string nameTitleKey = "@LBL85";
            // Column captions are fetched as labels for the connection, using the two label keys
            // above and an empty language argument.
            var titles = atlas.GetLabelsByLanguage(context.Connection, new[] {idTitleKey, nameTitleKey},
                String.Empty);
            columns.Add(new LookupColumn("id", titles[idTitleKey]));
            columns.Add(new LookupColumn("name", titles[nameTitleKey]));

            // The entity is built here rather than loaded, with only a name and the Table data
            // source type.
            var entity = new Entity() {DsType = DataSourceType.Table, Attributes = {{"Name", "dataArea"}}};
            var query = context.CreateQuery(entity, columns);

            var ds = query.PrimaryMasterQuery.ServerQueries.First().PrimaryDataSource;
            // Adds a range so only rows whose isVirtual field is False are returned.
            var filter = new FieldString("False", ds, "isVirtual");
            ds.RangeFields.Add(filter.Key, filter);

            var result = atlas.RunUnionQuery(query);
            return context.BuildResult(result, columns);
        }
    }

    /// <summary>
    /// Lists legal entities by id and name on the Ax7 platform.
    /// </summary>
    public class Ax7CompanyLookup : ILookupRule
    {
        /// <summary>
        /// Applies only when Platform is Ax7, the field is a data area id per CompanyOperationsAx7,
        /// and LegalEntities has both LegalEntityId and Name; any exception is logged and treated
        /// as not applying.
        /// </summary>
        public bool IsApply(FieldLookupViewModel context)
        {
            try {
                if (context.Platform is {} p && p == DataPlatform.Ax7 &&
                    CompanyOperationsAx7.IsDataAreaId(context.FieldName)) {
                    var entity = context.Atlas.EntityByName(context.Connection, "LegalEntities");
                    if (entity != null && entity.Fields.ContainsKey("LegalEntityId") &&
                        entity.Fields.ContainsKey("Name")) {
                        return true;
                    }
                }
            }
            catch (Exception e) {
                AtlasEventLog.Write("Ax7CompanyLookup.IsApply() exception: " + e.Message, AtlasEventLog.EventType.Error);
            }

            return false;
        }

        /// <summary>
        /// The id column comes first, so legal entity ids become the titles written to the
        /// criterion.
        /// </summary>
        public DataTable RunLookup(FieldLookupViewModel context)
        {
            var atlas = context.Atlas;
            var columns = new List<LookupColumn>();

            var entityName = "LegalEntities";
            var entity = atlas.EntityByName(context.Connection, entityName);
            var fieldName = "LegalEntityId";
            var labelName = "Name";
            if (entity != null && entity.Fields.ContainsKey(fieldName) && entity.Fields.ContainsKey(labelName)) {
                var idField = entity.Fields[fieldName];
                var labelField = entity.Fields[labelName];

                columns.Add(new LookupColumn(fieldName, idField.GetLabel()));
                columns.Add(new LookupColumn(labelName, labelField.GetLabel()));

                var query = context.CreateQuery(entity, columns);

                var result = atlas.RunUnionQuery(query);
                return context.BuildResult(result, columns);
            }

            // Reached only when the entity or its fields are missing; a null table leaves the list
            // empty.
            return null;
        }
    }

    /// <summary>
    /// Lists the values of an enum field.
    /// </summary>
    public class EnumLookup : ILookupRule
    {
        public bool IsApply(FieldLookupViewModel context)
        {
            // Applies when the field type is "Enum".
            return context.EntityField.GetFieldType().Equals("Enum");
        }

        /// <summary>
        /// Builds the table directly from the enum definition, without a query: one row per enum
        /// value with its name and label.
        /// </summary>
        public DataTable RunLookup(FieldLookupViewModel context)
        {
            var client = context.Atlas.Client;
            // The field's EnumType attribute gives the enum name, which is turned into an id to
            // load the enum.
            var enumId = client.EnumNameToId(context.Connection, context.EntityField.Attributes["EnumType"]);
            var entity = client.Enum(context.Connection, enumId);
            var dataTable = new DataTable();
            dataTable.Columns.Add(new DataColumn("Name"));
            dataTable.Columns.Add(new DataColumn("Label"));
            foreach (var entityField in entity.Fields.Values) {
                var name = entityField.GetName();
                var label = entityField.GetLabel();
                var dataRow = dataTable.NewRow();
                dataTable.Rows.Add(dataRow);
                dataRow.ItemArray = new[] {name, label};
            }

            return dataTable;
        }
    }

    /// <summary>
    /// Lists rows of the table the field refers to, limited by fixed-value relations from the
    /// field's extended data type.
    /// </summary>
    public class MainTableLookup : ILookupRule
    {
        /// <summary>
        /// Applies when the client reports a main table for this table and field.
        /// </summary>
        public bool IsApply(FieldLookupViewModel context)
        {
            return context.Atlas.Client.MainTable(context.Connection, context.TableName, context.FieldName) != null;
        }

        public DataTable RunLookup(FieldLookupViewModel context)
        {
            var connection = context.Connection;
            var client = context.Atlas.Client;
            var atlas = context.Atlas;
            var columns = new List<LookupColumn>();
            var fieldName = context.FieldName;
            var entity = client.MainTable(connection, context.TableName, context.FieldName);

            // The shown columns come from GetReturnColumns, so the first of them supplies the
            // titles.
            context.GetReturnColumns(entity, columns);

            var query = context.CreateQuery(entity, columns);

            string extendedDataType;
            // Without an ExtendedDataType attribute the query runs with no extra ranges.
            if (context.EntityField.Attributes.TryGetValue("ExtendedDataType", out extendedDataType)) {
                var ds = query.PrimaryMasterQuery.ServerQueries.First().PrimaryDataSource;
                var edtId = client.TypeNameToId(connection, extendedDataType);
                var edt = client.ExtendedDataType(connection, edtId);

                List<EntityRelation> relations = null;
                string arrayLengthAttribute;
                int arrayLength;
                // For an array type longer than one element, the relations of the element named
                // inside the square brackets of the field name are used instead of the type's own.
                if (edt.Attributes.TryGetValue("ArrayLength", out arrayLengthAttribute) &&
                    int.TryParse(arrayLengthAttribute, out arrayLength) && arrayLength > 1) {
                    // For example "Dimension[2]" yields "2", which is used as the key into the
                    // type's fields.
                    var fieldPosition = Regex.Match(fieldName, @"(?:[^\[\]]*)\[([\w\d]*)\]").Groups[1].Value;
                    relations = edt.Fields[fieldPosition].Relations;
                }
                else {
                    relations = edt.Relations;
                }

                // Every relation must carry RelatedField and Table attributes, since they are read
                // by indexer.
                foreach (var relation in relations) {
                    string relatedFieldName = relation.Attributes["RelatedField"];
                    string relatedTableKey = relation.Attributes["Table"];

                    // Only relations with a fixed Value whose table matches the queried data
                    // source add a range, setting the related field to that value.
                    if (relation.Attributes.ContainsKey("Value") && ds.Name.Equals(relatedTableKey)) {
                        var filter = new FieldString(relation.Attributes["Value"], ds, relatedFieldName);
                        ds.RangeFields.Add(filter.Key, filter);
                    }
                }
            }

            var result = atlas.RunUnionQuery(query);
            return context.BuildResult(result, columns);
        }
    }

    /// <summary>
    /// Fallback that lists the distinct values found in the field's own table.
    /// </summary>
    public class FieldLookup : ILookupRule
    {
        public bool IsApply(FieldLookupViewModel context)
        {
            return true;
        }

        /// <summary>
        /// Queries the one field and relies on BuildResult to drop duplicate values.
        /// </summary>
        public DataTable RunLookup(FieldLookupViewModel context)
        {
            var atlas = context.Atlas;
            var columns = new List<LookupColumn>();
            var entity = context.Entity;
            columns.Add(new LookupColumn(context.EntityField.GetName(), context.EntityField.GetLabel()));

            var query = context.CreateQuery(entity, columns);
            var result = atlas.RunUnionQuery(query);
            return context.BuildResult(result, columns);
        }
    }

    /// <summary>
    /// IsApply returns false and RunLookup returns an empty table.
    /// </summary>
    public class DateIntervalLookup : ILookupRule
    {
        public bool IsApply(FieldLookupViewModel context)
        {
            return false;
        }

        public DataTable RunLookup(FieldLookupViewModel context)
        {
            return new DataTable();
        }
    }

    /// <summary>
    /// Lists values for a ledger or default dimension field from the table named in its
    /// LookupSource attribute.
    /// </summary>
    public class LedgerDimensionLookup : ILookupRule
    {
        /// <summary>
        /// Applies when either dimension flag is present and parses as true, and LookupSource is
        /// set; a flag whose text is not true or false makes Boolean.Parse throw.
        /// </summary>
        public bool IsApply(FieldLookupViewModel context)
        {
            var field = context.EntityField;
            return (field.Attributes.ContainsKey("IsLedgerDimensionField") &&
                    Boolean.Parse(field.Attributes["IsLedgerDimensionField"]) ||
                    field.Attributes.ContainsKey("IsDefaultDimensionField") &&
                    Boolean.Parse(field.Attributes["IsDefaultDimensionField"])) &&
                   field.Attributes.ContainsKey("LookupSource");
        }

        /// <summary>
        /// When the field has a DimensionFinancialTagCategory attribute, results are narrowed to
        /// that category.
        /// </summary>
        public DataTable RunLookup(FieldLookupViewModel context)
        {
            var connection = context.Connection;
            var atlas = context.Atlas;
            var columns = new List<LookupColumn>();

            var field = context.EntityField;
            var tableName = field.Attributes["LookupSource"];

            Entity entity;
            // A failed entity load is rethrown with a message naming the lookup, keeping the
            // original as the inner exception.
            try {
                entity = atlas.EntityByName(connection, tableName);
            }
            catch (Exception ex) {
                throw new Exception("Lookup on Ledger Dimension fieldVm failed: " + ex.Message, ex);
            }

            context.GetReturnColumns(entity, columns);

            var q2 = context.CreateQuery(entity, columns);
            // The range compares the FinancialTagCategory field with the attribute's value.
            if (field.Attributes.ContainsKey("DimensionFinancialTagCategory")) {
                DataSource ds = q2.PrimaryMasterQuery.ServerQueries.FirstOrDefault()
                    .PrimaryDataSource;
                var filter = new FieldString(field.Attributes["DimensionFinancialTagCategory"],
                    q2.PrimaryMasterQuery.ServerQueries.FirstOrDefault().PrimaryDataSource,
                    "FinancialTagCategory");
                ds.RangeFields.Add(filter.Key, filter);
            }

            var result = atlas.RunUnionQuery(q2);
            return context.BuildResult(result, columns);
        }
    }
}
