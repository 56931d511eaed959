/*
 * Rebuilds the editable query view model from a saved ClientQuery in one pass through Load. Load
 * first turns every server query into a view model, filling the shared _fieldsLookup that maps
 * each model output field to its FieldVM. It then marks selected fields and rebuilds the links
 * between server queries. Next it creates one output field per column and wires calculated columns
 * to the fields they use. Subclasses decide how connections, data sources, filters and fields are
 * created, and whether a filter generation template is loaded.
 */
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.FilterGeneration.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    /// <summary>
    /// Base class for loading a query structure and layout from a model.
    /// </summary>
    public abstract class NewQueryLoaderBase
    {
        /// <summary>
        /// Maps each model output field to the FieldVM built for it. Load replaces it on every call
        /// and LoadServerQueryVm fills it, so a later step that reads it throws
        /// KeyNotFoundException if a column names a field the server queries never loaded.
        /// </summary>
        private Dictionary<FieldOutputField, FieldVM> _fieldsLookup;

        protected ClientQueryVM ClientQueryVm { get; set; }

        /// <summary>
        /// Call order inside Load matters: server queries and their fields must exist before
        /// selected fields are marked, and selected fields must be marked before relations are
        /// rebuilt. All output fields must exist before calculated columns are wired. The union
        /// query must be set, or the method throws before any work is done.
        /// </summary>
        public ClientQueryVM Load(ClientQuery clientQuery)
        {
            ClientQueryVm = new ClientQueryVM
            {
                ContextQueries = clientQuery.ContextQueries,
                ExpansionState = clientQuery.ExpansionState,
                Title = clientQuery.ContentControlTitle,
            };
            var masterQueryLookup = new Dictionary<Guid, MasterQueryVM>();
            var unionQuery = clientQuery.UnionQuery ?? throw new Exception("Union query cannot be null.");
            var columns = unionQuery.Columns;
            _fieldsLookup = new Dictionary<FieldOutputField, FieldVM>();
            var serverQueryVmListLookup = new Dictionary<IMasterQuery, List<ServerQueryVM>>();
            foreach (var master in unionQuery.MasterQueries)
            {
                // Each master query view model keeps its model. Later steps look it up by
                // master.Id, so MasterQueryId must equal the model's Id.
                var masterQueryVm = MasterQueryVM.Create(ClientQueryVm, null);
                masterQueryVm.MasterQuery = master;
                masterQueryLookup[masterQueryVm.MasterQueryId] = masterQueryVm;
                var currentServerQueryVmList = new List<ServerQueryVM>();
                foreach (var currentServerQuery in master.ServerQueries)
                {
                    // Every server query takes the master view model's Id and the client query's
                    // Type. LoadServerQueryVm also adds each of its output fields to
                    // _fieldsLookup.
                    var currentServerQueryVm = LoadServerQueryVm(currentServerQuery, masterQueryVm.Id);
                    currentServerQueryVm.Type = ClientQueryVm.Type;
                    currentServerQueryVmList.Add(currentServerQueryVm);
                    masterQueryVm.ServerQueryVms.Add(currentServerQueryVm);
                }
                // Keyed by the model instance, so the second loop can fetch the same list by
                // master. Add throws if one master instance appears twice in MasterQueries.
                serverQueryVmListLookup.Add(master, currentServerQueryVmList);
            }

            foreach (var master in unionQuery.MasterQueries)
            {
                // Only field columns select fields, and each column is stamped with the Id of the
                // master that owns it. A column whose ServerQuery is not one of this master's
                // server queries is skipped. The Contains check keeps a field from being selected
                // twice.
                foreach (var column in master.Columns.OfType<FieldColumn>())
                {
                    column.IdMasterQuery = master.Id;
                    if (master.ServerQueries.Contains(column.ServerQuery)) //should be included in current master query
                    {
                        var fieldVm = _fieldsLookup[column.Field];
                        var childServerQuery = fieldVm.DataSource.ServerQueryVm;
                        if (!childServerQuery.SelectedFields.Contains(fieldVm))
                        {
                            childServerQuery.SelectedFields.Add(fieldVm);
                        }
                    }
                }

                var serverQueryVms = serverQueryVmListLookup[master];
                // Relations are rebuilt only after selection, because LoadMasterRelations matches
                // link fields against SelectedFields only.
                LoadMasterRelations(ClientQueryVm, master, serverQueryVms, masterQueryLookup[master.Id]);
            }


            ClientQueryVm.Properties?.Load(clientQuery);

            //load output fields
            var calculatedFieldLookup = new Dictionary<Column, CalculatedField>();
            var iOutputFieldLookup = new Dictionary<Column, IOutputField>();
            foreach (var master in clientQuery.UnionQuery.MasterQueries)
            {
                foreach (var column in master.Columns)
                {
                    var label = column.Label;
                    var customLabel = column.CustomLabel;

                    IOutputField outputField;
                    // A field column reuses the FieldVM already built for its model field, so the
                    // same object appears both in its data source and in the output list.
                    if (column is FieldColumn) //filter
                    {
                        var fieldColumn = (FieldColumn)column;
                        var fieldVm = _fieldsLookup[fieldColumn.Field];

                        outputField = fieldVm;
                        fieldVm.DataProperties.DateRounding = fieldColumn.Field.DataRounding;
                    }
                    else
                    {
                        // Every other column type becomes a new CalculatedField, with a
                        // CalculationType chosen by the column's runtime type. A type not listed
                        // keeps the default Type. Each one is recorded so its arguments can be
                        // wired once every column exists.
                        if (column is FormatColumn formatColumn) //calculation
                        {
                            var calculatedField = new CalculatedField
                            {
                                Name = column.Name,
                                Type = CalculationType.Calculation
                            };
                            outputField = calculatedField;
                            calculatedFieldLookup.Add(column, calculatedField);
                        }
                        else if (column is RunningBalanceColumn runningBalance)
                        {
                            // Running balance
                            var calculatedField = new CalculatedField
                            {
                                Name = column.Name,
                                Type = CalculationType.RunningBalance
                            };
                            outputField = calculatedField;
                            calculatedFieldLookup.Add(column, calculatedField);
                        }
                        else if (column is PercentageColumn percentageField)
                        {
                            // Percentage
                            var calculatedField = new CalculatedField
                            {
                                Name = column.Name,
                                Type = CalculationType.Percentage
                            };
                            outputField = calculatedField;
                            calculatedFieldLookup.Add(column, calculatedField);
                        }
                        else if (column is ManagedColumn managedColumn)
                        {
                            // Managed
                            var calculatedField = new CalculatedField
                            {
                                Name = column.Name,
                                Type = CalculationType.Managed
                            };
                            outputField = calculatedField;
                            calculatedFieldLookup.Add(column, calculatedField);
                        }
                        else if (column is RankColumn rankColumn)
                        {
                            var calculatedField = new CalculatedField
                            {
                                Name = column.Name,
                                Type = CalculationType.Ranking
                            };
                            outputField = calculatedField;
                            calculatedFieldLookup.Add(column, calculatedField);
                        }
                        else
                        {
                            var calculatedField = new CalculatedField
                            {
                                Name = column.Name
                            };
                            outputField = calculatedField;
                            calculatedFieldLookup.Add(column, calculatedField);
                        }
                    }

                    // The base ResolveColumnLabel sets CustomDisplayLabel to the column's Label,
                    // not to its CustomLabel. A subclass may change that.
                    outputField.CustomLabel = customLabel;
                    ResolveColumnLabel(outputField, customLabel, label);
                    masterQueryLookup[master.Id].OutputFields.Add(outputField);
                    // Lets running balance and percentage columns find the output field for their
                    // ValueColumn, even when that column comes later in the list.
                    iOutputFieldLookup.Add(column, outputField);

                    outputField.MasterQueryId = master.Id;
                    outputField.MasterQueryVmId = masterQueryLookup[master.Id].Id;
                }
            }
            // This runs as a second pass because a calculation can refer to any output column,
            // including ones created after it. Managed, ranking and untyped fields get no
            // arguments here.
            foreach (var pairCalculatedField in calculatedFieldLookup)
            {
                var column = pairCalculatedField.Key;
                var outputField = pairCalculatedField.Value;
                switch (outputField.Type)
                {
                    case CalculationType.Calculation:
                        var formatColumn = (FormatColumn)column;
                        // Each column reference in the stored formula is read as an index into
                        // ClientQueryVm.OutputFields. It is rewritten as an argument number into
                        // outputField.Fields, and a field that appears again reuses its first
                        // argument number. For example, references to output fields 3, 1 and 3
                        // give Fields [field 3, field 1] and argument numbers 0, 1 and 0.
                        outputField.Formula = System.Text.RegularExpressions.Regex.Replace(formatColumn.Formula,
                                FormulaConstants.COLUMN_REGEX_PATTERN, match =>
                                {
                                    var group = match.Groups[FormulaConstants.COLUMN_REGEX_GROUP].Value;
                                    var index = int.Parse(group);
                                    var field = ClientQueryVm.OutputFields[index];
                                    var fieldController = field as IOutputField;
                                    var argumentNumber = outputField.Fields.IndexOf(fieldController);
                                    if (argumentNumber < 0)
                                    {
                                        argumentNumber = outputField.Fields.Count;
                                        outputField.Fields.Add(fieldController);
                                    }
                                    return string.Format(FormulaConstants.COLUMN_FORMAT, argumentNumber);
                                });
                        break;
                    case CalculationType.RunningBalance:
                        var runningBalanceColumn = (RunningBalanceColumn)column;
                        var valueColumn = runningBalanceColumn.ValueColumn;
                        // A missing value column leaves Fields empty instead of failing. A value
                        // column that is not among the loaded columns throws KeyNotFoundException.
                        if (valueColumn != null)
                        {
                            outputField.Fields.Add(iOutputFieldLookup[valueColumn]);
                        }
                        break;
                    case CalculationType.Percentage:
                        var percentageColumn = (PercentageColumn)column;
                        var valueCol = percentageColumn.ValueColumn;
                        if (valueCol != null)
                        {
                            outputField.Fields.Add(iOutputFieldLookup[valueCol]);
                        }
                        break;
                }
            }
            if (IsLoadFilterGeneration())
            {
                LoadFilterGenerationTemplate(clientQuery, ClientQueryVm);
            }

            // Runs last, so relation states are evaluated over the fully loaded queries, relations
            // and output fields.
            ClientQueryVm.EvaluateRelationStates();
            return ClientQueryVm;
        }
        /// <summary>
        /// returns id pair for ServerQuery and MasterQuery
        /// </summary>
        private Dictionary<Guid, Guid> ServerQueryToMasterQueryDictionaryCreate(ClientQuery clientQuery)
        {
            var result = new Dictionary<Guid, Guid>();
            foreach (var masterQuery in clientQuery.UnionQuery.MasterQueries)
            {
                foreach (var serverQuery in masterQuery.ServerQueries)
                {
                    result[serverQuery.Id] = masterQuery.Id;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the filter generation template from the model against the finished view model. It
        /// then creates the system filter layouts, which depend on whether the query is a formula
        /// query.
        /// </summary>
        private static void LoadFilterGenerationTemplate(ClientQuery clientQuery,
                                                         ClientQueryVM clientQueryVmViewModel)
        {
            var filterGenerationTemplate = NewFilterGenerationTemplate.Load(clientQuery,
                                                                         clientQuery.FilterGenerationTemplate,
                                                                         clientQueryVmViewModel);
            clientQueryVmViewModel.FilterGenerationTemplate = filterGenerationTemplate;

            filterGenerationTemplate.CreateSystemFilterLayouts(clientQueryVmViewModel.IsFormula);
        }

        /// <summary>
        /// Receives the column's CustomLabel and Label, in that order. The base version shows Label
        /// as the display label, and subclasses may override it.
        /// </summary>
        protected virtual void ResolveColumnLabel(IOutputField outputField, string customLabel, string customDisplayLabel)
        {
            outputField.CustomDisplayLabel = customDisplayLabel;
        }

        private static void LoadColumnStyle(IOutputField field, ReportColumn column)
        {
            if (field is CalculatedField)
            {
                ((CalculatedField)field).StyleProperties.IsVisible = column.IsVisible;
            }
            else if (field is FieldVM)
            {
                ((FieldVM)field).StyleProperties.IsVisible = column.IsVisible;
                ((FieldVM)field).StyleProperties.WasVisible = column.IsVisible;
            }

            field.StyleProperties.Format = column.FormatString;
            field.StyleProperties.IsMatrixTotalRow = column.ShowMatrixTotalRow;
            field.StyleProperties.IsMatrixTotalColumn = column.ShowMatrixTotalColumn;
            field.StyleProperties.LookupReturnLocation = column.LookupReturnLocation;
            field.StyleProperties.IsShowGrandTotal = column.ShowGrandTotal;
        }

        /// <summary>
        /// Rebuilds each stored relation as a NewRelation on its secondary server query. Primary
        /// and secondary indexes refer to this master's server queries in their model order.
        /// PrimaryKeyRelation[i] is paired with ForeignKeyRelation[i], so the foreign list needs at
        /// least as many entries. A key field that is not selected leaves that side of the join
        /// null, which the link checks later report as "Link source field not set" or "Link target
        /// field not set". If two relations target the same query, the later one replaces the
        /// earlier.
        /// </summary>
        private static void LoadMasterRelations(ClientQueryVM clientQueryVm,
                                                IMasterQuery master,
                                                List<ServerQueryVM> serverQueryVms,
                                                MasterQueryVM masterQueryVm)
        {
            foreach (ServerQueryRelation serverQueryRelation in master.ServerQueryRelations)
            {
                int primaryServerQueryIndex = serverQueryRelation.PrimaryServerQueryIndex;
                int secondaryServerQueryIndex = serverQueryRelation.SecondaryServerQueryIndex;

                ServerQueryVM source = serverQueryVms[primaryServerQueryIndex];
                ServerQueryVM target = serverQueryVms[secondaryServerQueryIndex];
                // Each selected source field is wrapped with a resolver that returns its server
                // query's current position in this master. The source side is matched by Key, and
                // the target side by data source key and name.
                List<LinkField> sourceFields = source.SelectedFields.Select(f => new LinkField(source, f, query => masterQueryVm.ServerQueryVms.IndexOf(query))).ToList();

                NewRelation newRelation = new NewRelation { JoinMode = serverQueryRelation.JoinMode };

                //important!!! some of the fields many be not loaded into query
                for (int i = 0; i < serverQueryRelation.PrimaryKeyRelation.Count; i++)
                {
                    Field sourceModelField = serverQueryRelation.PrimaryKeyRelation[i];
                    Field targetModelField = serverQueryRelation.ForeignKeyRelation[i];

                    LinkField sourceField = sourceFields.FirstOrDefault(item => item.FieldVm.Key.Equals(sourceModelField.Key));
                    FieldVM targetField = target.SelectedFields.FirstOrDefault(f => f.IsEqual(targetModelField.DataSourceKey, targetModelField.Name));

                    NewFieldJoin newFieldJoin = new NewFieldJoin { SourceField = sourceField, TargetFieldVm = targetField };
                    newRelation.FieldJoins.Add(newFieldJoin);
                }

                target.Relation = newRelation;
            }
        }
        /// <summary>
        /// Works in two passes over DataSourcesList. The first pass creates every data source and
        /// links each child to its parent. The parent is looked up among sources already added, so
        /// parents must come before their children in the list. The second pass adds filters and
        /// output fields once the whole hierarchy exists.
        /// </summary>
        private ServerQueryVM LoadServerQueryVm(IServerQuery serverQuery, Guid masterQueryVmId)
        {
            var serverQueryVm = new ServerQueryVM(masterQueryVmId);
            var masterQueryIndex = ClientQueryVm.MasterQueryIndexGet(masterQueryVmId);
            var connectionName = serverQuery.DataConnection.Name;
            serverQueryVm.Connection = CreateConnection(connectionName);
            var dataSourceLookup = new Dictionary<DataSource, NewDataSource>();
            //do not change - !!! is being used to get parent
            foreach (DataSource source in serverQuery.DataSourcesList)
            {
                //v.23 new hierarchy must be created
                NewDataSource ds = CreateDataSource(serverQuery.DataConnection.Name, source);
                if (!String.IsNullOrEmpty(source.ParentFieldDataSourceKey))
                {
                    NewDataSource parentSource = serverQueryVm.GetDataSource(source.ParentFieldDataSourceKey);
                    ds.ParentFieldName = source.ParentFieldName;
                    ds.RelatedFieldName = source.RelatedFieldName;

                    NewDataSource parentDataSource = serverQueryVm.GetDataSource(parentSource.Key);
                    ds.ParentDataSource = parentDataSource;
                    parentDataSource.ChildDataSources.Add(ds);
                }

                serverQueryVm.AddDataSource(ds);
                dataSourceLookup.Add(source, ds);
            }
            // new hierarchy must be created before that
            foreach (DataSource source in serverQuery.DataSourcesList)
            {
                //v.23 new hierarchy must be created
                NewDataSource ds = dataSourceLookup[source];

                //filters
                foreach (FieldString modelFilter in source.RangeFields.Values.OfType<FieldString>())
                {
                    NewFilter filter = CreateFilter(modelFilter, ds);
                    ds.AddFilter(filter);
                }
                //output fields
                foreach (FieldOutputField field in source.OutputFields.Values)
                {
                    FieldVM fieldVm = CreateOutputField(ds, field);
                    fieldVm.DataProperties.Aggregation = field.Aggregation;
                    fieldVm.DataProperties.SortOrder = field.SortOrder;
                    fieldVm.DataProperties.IsInvert = field.Invert;
                    fieldVm.ServerQueryId = serverQuery.Id;
                    fieldVm.MasterQueryVmId = masterQueryVmId;
                    fieldVm.MasterQueryIndex = masterQueryIndex;
                    ds.Fields.Add(fieldVm);

                    // Throws if the same model field instance is loaded twice, for example when it
                    // is shared by two data sources.
                    _fieldsLookup.Add(field, fieldVm);
                }
            }
            return serverQueryVm;
        }

        /// <summary>
        /// Copies the data source from its model. A cache data source takes its RefersTo from
        /// GetCacheRefersTo instead of from the model.
        /// </summary>
        protected virtual NewDataSource CreateDataSource(string connectionName, DataSource dataSource)
        {
            var refersTo = dataSource.RefersTo;

            // When the datasource type is a cache the datasource refers to needs the check as when uploading the report to the server the value can change.
            if (dataSource.DataSourceType == DataSourceType.Cache)
            {
                refersTo = GetCacheRefersTo(dataSource);
            }

            var result = NewDataSource.BuildFromModel(dataSource);
            result.RefersTo = refersTo;

            return result;
        }

        protected virtual string GetCacheRefersTo(DataSource dataSource)
        {
            return string.Empty;
        }

        /// <summary>
        /// Subclass hooks: IsLoadFilterGeneration decides whether Load builds the filter generation
        /// template, and the Create methods build the view objects for each model item.
        /// </summary>
        protected abstract bool IsLoadFilterGeneration();

        protected abstract NewFilter CreateFilter(FieldString filterModel, NewDataSource ds);
        protected abstract FieldVM CreateOutputField(NewDataSource ds, FieldOutputField outputModel);
        protected abstract NewDataConnection CreateConnection(string connectionName);
    }
}
