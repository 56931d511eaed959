/*
 * Converts the wizard's new-upload view model into an UploadQuery model. BuildQuery picks the
 * top-level query type and builds one template for append, update and find-and-replace uploads, or
 * a header and a lines template for journals. It then applies the validation switch and the
 * InventDim unit flags to every template. BuildTemplateModel assembles a ServerQuery from the
 * template's data sources, filters and fields, keeping a lookup from field view models to output
 * fields. It then uses that lookup to turn each upload field into one or more upload columns
 * according to its value type. The static check methods hand validation to
 * ClientQueryVMValidation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.NewWizard
{
    /// <summary>
    /// Builds an upload query model out of the wizard's viewmodels
    /// </summary>
    public class NewUploadQueryBuilder
    {

        /// <summary>
        /// BuildDataSources uses Atlas to look up an entity for every data source, so it has to be
        /// set before BuildQuery runs.
        /// </summary>
        public NewUploadQueryBuilder(IAtlasController atlas)
        {
            Atlas = atlas;
        }

        public IAtlasController Atlas { get; set; }

        /// <summary>
        /// Needs uploadQuery and its MetaData to be non-null, and Template1 to be set. Journal
        /// uploads also need Template2.
        /// </summary>
        public UploadQuery BuildQuery(NewUploadQuery uploadQuery)
        {
            var model = new UploadQuery ();
            model.Title = uploadQuery.Title;
            model.MetaData = new MetaData();
            uploadQuery.MetaData.UpdateModel(model.MetaData);
            // For a journal this gives JournalHeader, so the top-level type of a journal
            // query equals its header template's type. The preview checks for exactly that type.
            model.QueryType = GetModelType(uploadQuery.UploadType);
            switch (uploadQuery.UploadType)
            {
                case UploadQueryType.Append:
                case UploadQueryType.Update:
                case UploadQueryType.FindReplace:
                    UploadQueryTemplate template = uploadQuery.Template1;
                    UploadTemplate templateModel = BuildTemplateModel(template);
                    // BuildTemplateModel set the type from the template's own UploadType; it is
                    // overwritten here so the template matches the top-level type.
                    templateModel.Query.QueryType = model.QueryType;
                    model.UploadTemplates.Add(templateModel);
                    break;
                case UploadQueryType.Journal:
                    var headerModel = BuildTemplateModel(uploadQuery.Template1);
                    var linesModel = BuildTemplateModel(uploadQuery.Template2);
                    // Journal templates take their role from their position: the first is the
                    // header, the second the lines. The preview and later code read them in that
                    // order.
                    headerModel.Query.QueryType = QueryType.JournalHeader;
                    linesModel.Query.QueryType = QueryType.JournalLine;
                    model.UploadTemplates.Add(headerModel);
                    model.UploadTemplates.Add(linesModel);
                    // Return-field settings and the success and failure method names are copied
                    // only for journals.
                    model.ReturnFieldKey = uploadQuery.ReturnFieldKey;
                    model.ReturnFieldInsertLocation = uploadQuery.ReturnFieldInsertLocation;
                    model.SuccessMethodName = uploadQuery.SuccessMethodName;
                    model.FailureMethodName = uploadQuery.FailureMethodName;
                    IServerQuery headerQuery = model.UploadTemplates[0].Query;
                    IServerQuery linesQuery = model.UploadTemplates[1].Query;
                    headerQuery.QueryType = QueryType.JournalHeader;
                    linesQuery.QueryType = QueryType.JournalLine;
                    break;
                default:
                    // Any other upload type stops the build here.
                    throw new ArgumentOutOfRangeException("Builder does not support Batch.");
            }

            // Runs after every template's columns exist, because ValidateInventDim searches those
            // columns by field key.
            foreach (var template in model.UploadTemplates)
            {
                template.IsDisableValidation = uploadQuery.IsDisableValidation;
                ValidateInventDim(template);
            }

            return model;
        }

        /// <summary>
        /// Sets the three unit attributes from whether any direct child of the primary data source
        /// is named InventDim (case-insensitive). For each such child it looks for a column whose
        /// output field key equals the child's key and related field joined by a dot; for key K and
        /// related field F that is "K.F". The first matching column is flagged as a method call and
        /// given the upload value "newDimId". Deeper data sources are not inspected.
        /// </summary>
        public void ValidateInventDim(UploadTemplate template)
        {
            IServerQuery query = template.Query;
            // Reset to False first, so a template without InventDim ends up False and an earlier
            // True on the same query does not survive.
            query.Attributes[AtlasQueryAttributeName.EnergyUnitField] = bool.FalseString;
            query.Attributes[AtlasQueryAttributeName.VolumeUnitField] = bool.FalseString;
            query.Attributes[AtlasQueryAttributeName.WeightUnitField] = bool.FalseString;
            foreach (DataSource childDataSource in query.PrimaryDataSource.ChildDataSources.Values)
            {
                string field = string.Empty;
                if (childDataSource.Name.Equals("InventDim", StringComparison.OrdinalIgnoreCase))
                {
                    string inventDimField = childDataSource.RelatedFieldName;
                    field = string.Format("{0}.{1}", childDataSource.Key, inventDimField);

                    query.Attributes[AtlasQueryAttributeName.EnergyUnitField] = bool.TrueString;
                    query.Attributes[AtlasQueryAttributeName.VolumeUnitField] = bool.TrueString;
                    query.Attributes[AtlasQueryAttributeName.WeightUnitField] = bool.TrueString;

                    UploadColumn columnModel = null;
                    foreach (UploadColumn model in template.Columns)
                    {
                        // The type check keeps the cast from failing on non-output fields. The key
                        // comparison is ordinal and case-sensitive.
                        if (model.Field is FieldOutputField && ((FieldOutputField) model.Field).Key.Equals(field))
                        {
                            columnModel = model;
                            break;
                        }
                    }
                    if (columnModel != null)
                    {
                        columnModel.Field.Attributes["MethodCall"] = bool.TrueString;
                        columnModel.UploadValue = "newDimId";
                    }
                }
            }
        }
        /// <summary>
        /// Maps a wizard upload type to a query type. A journal maps to the header type, and
        /// anything else, Batch for example, throws.
        /// </summary>
        public static QueryType GetModelType(UploadQueryType uploadType)
        {
            switch (uploadType)
            {
                case UploadQueryType.Append:
                    return QueryType.Insert;
                case UploadQueryType.Update:
                    return QueryType.Update;
                case UploadQueryType.FindReplace:
                    return QueryType.Replace;
                case UploadQueryType.Journal:
                    return QueryType.JournalHeader;
                default:
                    throw new ArgumentOutOfRangeException("Unknown upload type: " + uploadType.ToString());
            }
        }

        /// <summary>
        /// Builds every data source, with its filters and output fields, into serverQuery. Parents
        /// must come before their children in DataSources, or the parent lookup throws
        /// KeyNotFoundException. The two dictionaries passed in are filled for BuildTemplateModel;
        /// a field view model seen twice makes Add throw.
        /// </summary>
        private void BuildDataSources(ServerQuery serverQuery, ServerQueryVM serverQueryMv, Dictionary<FieldVM, FieldOutputField> outputFieldLookupByViewModel, Dictionary<FieldOutputField, ServerQuery> serverQueryLookupByOutputField)
        {
            var dataSourceLookupByViewModel = new Dictionary<NewDataSource, DataSource>();
            foreach (NewDataSource dataSourceViewModel in serverQueryMv.DataSources)
            {
                // The entity is resolved from the connection name and the data source name, then
                // handed to BuildFilters.
                RalsaZo.Atlas.Common.Metadata.Entity entity = Atlas.EntityByName(serverQuery.DataConnection.Name,dataSourceViewModel.Name);
                DataSource dataSource;
                if (dataSourceViewModel.ParentDataSource == null)
                {
                    dataSource = DataSource.Create(dataSourceViewModel.DsType, dataSourceViewModel.Name,
                                                   dataSourceViewModel.Label, -1);
                }
                else
                {
                    DataSource parent = dataSourceLookupByViewModel[dataSourceViewModel.ParentDataSource];

                    // With a related field name the child is joined field to field; without one it
                    // is joined through a relation on the parent field.
                    if (!string.IsNullOrEmpty(dataSourceViewModel.RelatedFieldName))
                    {
                        dataSource = DataSource.CreateByFieldJoin(dataSourceViewModel.DsType, dataSourceViewModel.Name,
                                                                  dataSourceViewModel.ParentFieldName, parent,
                                                                  dataSourceViewModel.RelatedFieldName);
                    }
                    else
                    {
                        dataSource = DataSource.CreateByRelationJoin(dataSourceViewModel.DsType, dataSourceViewModel.Name,
                                                                     dataSourceViewModel.ParentFieldName, parent);
                    }

                    // The child is registered under its key on the parent, and a duplicate key
                    // throws. It is also added to the query itself below.
                    parent.ChildDataSources.Add(dataSource.Key, dataSource);
                }
                dataSource.Label = dataSourceViewModel.Label;
                dataSourceLookupByViewModel.Add(dataSourceViewModel, dataSource);
                serverQuery.AddDataSource(dataSource);

                this.BuildFilters(entity, serverQuery, dataSourceViewModel, dataSource);

                // Each field becomes an output field on its data source, keeping its sort,
                // aggregation and invert settings. It is recorded in both lookups so upload
                // columns can find it later.
                foreach (FieldVM fieldVm in dataSourceViewModel.Fields)
                {
                    string name = fieldVm.Name;
                    string label = fieldVm.DisplayLabel;
                    string dataType = fieldVm.Type;
                    FieldOutputField field = FieldOutputField.Create(dataSource, name, label, dataType);
                    field.SortOrder = fieldVm.DataProperties.SortOrder;
                    field.Aggregation = fieldVm.DataProperties.Aggregation;
                    field.Invert = fieldVm.DataProperties.IsInvert;
                    dataSource.OutputFields.Add(field.Key, field);
                    outputFieldLookupByViewModel.Add(fieldVm, field);
                    serverQueryLookupByOutputField.Add(field, serverQuery);
                }
            }
        }

        /// <summary>
        /// Each wizard filter becomes a range field on the data source, keyed by the field's key,
        /// and a duplicate key throws. For update queries the identifier column handling may later
        /// replace an entry here.
        /// </summary>
        private void BuildFilters(RalsaZo.Atlas.Common.Metadata.Entity entity, ServerQuery serverQuery, NewDataSource dataSourceViewModel, DataSource dataSource)
        {
            foreach (NewFilter filter in dataSourceViewModel.Filters)
            {
                var field = filter.BuildModel(dataSource);
				dataSource.RangeFields.Add(field.Key, field);
            }
        }

        /// <summary>
        /// Builds the server query, and through it all output fields, first, because every upload
        /// field is resolved through the output-field lookup. Columns are added in UploadFields
        /// order, and a single field can yield several columns.
        /// </summary>
        private UploadTemplate BuildTemplateModel(UploadQueryTemplate uploadTemplateVm)
        {
            UploadQueryTemplate template = uploadTemplateVm;
            ServerQueryVM serverQueryMv = template.ServerQueryVm;
            if (serverQueryMv == null)
            {
                throw new NullReferenceException("Template is null");
            }
            if (serverQueryMv.Connection == null)
            {
                throw new NullReferenceException("Template's connection is null");
            }
            DataConnection cn = serverQueryMv.Connection.BuildModel();
            // Taken from the template's own upload type; for journals BuildQuery overwrites it
            // afterwards.
            QueryType queryType = GetModelType(template.UploadType);
            var serverQuery = new ServerQuery { DataConnection = cn, QueryType = queryType };

            var outputFieldLookupByViewModel = new Dictionary<FieldVM, FieldOutputField>();
            var serverQueryLookupByOutputField = new Dictionary<FieldOutputField, ServerQuery>();
            BuildDataSources(serverQuery, serverQueryMv,outputFieldLookupByViewModel,serverQueryLookupByOutputField);

            var columnList = new List<UploadColumn>();
            DataPlatform dataPlatform = serverQueryMv.Connection.DataPlatform;
            foreach (FieldVM fieldVm in template.UploadFields)
            {
                if (string.IsNullOrEmpty(fieldVm.Name))
                {
                    throw new Exception("Field name cannot be null");
                }
                // Every upload field must be among the data sources' fields, or this throws
                // KeyNotFoundException.
                FieldOutputField outputField = outputFieldLookupByViewModel[fieldVm];
                bool isMandatory = fieldVm.UploadProperties.IsMandatory;
                int numColumns = template.NumColumns;
                bool isNumberSequence = fieldVm.UploadProperties.IsNumberSequence;
                NumberSequenceCondition sequenceCondition = fieldVm.UploadProperties.NumberSequenceCondition;
                // This single value serves as the plain upload value, the incremental start value,
                // the number sequence value and the first multi-column value, depending on the
                // value type.
                string sequenceValue = fieldVm.UploadProperties.Value.Value;
                bool isVisible = fieldVm.StyleProperties.IsVisible;
                bool isUnique = fieldVm.UploadProperties.IsUnique;
                bool isSkipZero = fieldVm.UploadProperties.IsSkipZero;
                bool isDisable = fieldVm.UploadProperties.IsDisable;

                var columnModel = new UploadColumn(outputField, 0) { IsMandatory = isMandatory };
                columnModel.MetaData = new MetaData();
                fieldVm.UploadProperties.MetaData.UpdateModel(columnModel.MetaData);
                columnModel.SetIsVisible(isVisible);
                columnModel.SetIsUnique(isUnique);
                columnModel.SetIsSkipZero(isSkipZero);
                columnModel.SetIsDisable(isDisable);

                switch (fieldVm.UploadProperties.ValueType)
                {
                    // A plain value column. A number sequence, if set, is configured from the same
                    // value, and the value is still stored as UploadValue.
                    case UploadValueType.Value:
                        {
                            if (isNumberSequence)
                            {
                                columnModel.SetNumberSequence(sequenceCondition, sequenceValue, dataPlatform);
                            }

                            columnModel.UploadValue = sequenceValue;
                            columnList.Add(columnModel);
                            // In an update, a unique column identifies the rows to change, so its
                            // value becomes a range on its data source. A value starting with "="
                            // is stored as a refers-to rather than as plain criteria.
                            if (columnModel.IsUnique && queryType == QueryType.Update)
                            {
                                DataSource dataSource = serverQuery.GetDataSource(columnModel.Field.DataSourceKey);
                                if (dataSource == null)
                                    throw new Exception(string.Format("Upload identifier field's table '{0}' not found",
                                                                      columnModel.Field.DataSource.Name));

                                var rangeField = new FieldString(sequenceValue, dataSource, columnModel.Field.Name);
                                if (sequenceValue.StartsWith("="))
                                    rangeField.SetRefersTo(sequenceValue);
                                // An existing range on the same field wins when its effective
                                // criteria differ. If a filter already holds "A" and the column
                                // holds "B", the filter's "A" is kept; if both hold "A", the new
                                // range takes its place. The existing entry must be a FieldString
                                // or the cast throws.
                                if (dataSource.RangeFields.ContainsKey(columnModel.Field.Key))
                                {
                                    var existingRangeField = (FieldString)dataSource.RangeFields[columnModel.Field.Key];
                                    string sExpKri = existingRangeField.HasRefersTo()
                                                         ? existingRangeField.GetRefersTo()
                                                         : existingRangeField.GetCriteria();
                                    string sNewKri = rangeField.HasRefersTo()
                                                         ? rangeField.GetRefersTo()
                                                         : rangeField.GetCriteria();
                                    if (sExpKri != sNewKri)
                                    {
                                        rangeField = existingRangeField;
                                    }
                                }
                                dataSource.RangeFields[rangeField.Key] = rangeField;
                            }
                        }
                        break;
                    // An incremental column only stores its start value and the Incremental flag.
                    case UploadValueType.Incremental:
                        {
                            columnModel.Incremental = true;
                            columnModel.UploadValue = sequenceValue;

                            columnList.Add(columnModel);
                        }
                        break;
                    // One field expands into numColumns columns. Only the first takes the date
                    // settings and Value.Value; column i takes Values[i] when that many values
                    // exist. With numColumns 3 and two values, the columns get Value.Value,
                    // Values[1] and no value. A numColumns of 1 or less gives a single column.
                    case UploadValueType.MultiColumns:
                        {
                            columnModel.MultiColumn = true;
                            columnModel.NumColumns = numColumns;
                            FieldVM dateFieldVm = template.AutoIncrementDateColumn;
                            if (dateFieldVm != null)
                            {
                                // The date field must also be among the data sources' fields, or
                                // this lookup throws.
                                FieldOutputField dateField = outputFieldLookupByViewModel[dateFieldVm];
                                columnModel.StartDateFieldKey = dateField.Key;
                                columnModel.Period = dateFieldVm.UploadProperties.DatePeriod;
                                columnModel.PeriodCount = dateFieldVm.UploadProperties.DatePeriodCount;
                            }
                            columnModel.UploadValue = sequenceValue;

                            columnList.Add(columnModel);

                            for (int columnIndex = 1; columnIndex < numColumns; columnIndex++)
                            {
                                // The extra columns repeat the first column's flags and metadata
                                // but carry no date settings.
                                var multiColModel = new UploadColumn(outputField, 0){ IsMandatory = isMandatory };
                                multiColModel.MetaData = new MetaData();
                                fieldVm.UploadProperties.MetaData.UpdateModel(multiColModel.MetaData);
                                multiColModel.MultiColumn = true;
                                multiColModel.SetIsVisible(isVisible);
                                multiColModel.SetIsUnique(isUnique);
                                multiColModel.SetIsSkipZero(isSkipZero);
                                multiColModel.SetIsDisable(isDisable);

                                if (columnIndex < fieldVm.UploadProperties.Values.Count)
                                {
                                    multiColModel.UploadValue =
                                        fieldVm.UploadProperties.Values[columnIndex].Value;
                                }

                                columnList.Add(multiColModel);
                            }
                        }
                        break;

                    // The column is tied to the parent field by name, and that name also feeds the
                    // number sequence when one is set.
                    case UploadValueType.ParentField:
                        {
                            if (fieldVm.UploadProperties.ParentFieldVm == null)
                            {
                                throw new Exception("Parent fieldVm not selected");
                            }
                            if (isNumberSequence)
                            {
                                columnModel.SetNumberSequence(sequenceCondition,
                                                              fieldVm.UploadProperties.ParentFieldVm.Name,
                                                              dataPlatform);
                            }
                            columnModel.ParentFieldName = fieldVm.UploadProperties.ParentFieldVm.Name;
                            columnList.Add(columnModel);
                        }
                        break;
                    // The column is tied to the child field by key, and that key also feeds the
                    // number sequence when one is set.
                    case UploadValueType.ChildField:
                        {
                            if (fieldVm.UploadProperties.ChildFieldVm == null)
                            {
                                throw new Exception("Parent fieldVm not selected");
                            }
                            if (isNumberSequence)
                            {
                                columnModel.SetNumberSequence(sequenceCondition,
                                                              fieldVm.UploadProperties.ChildFieldVm.Key,
                                                              dataPlatform);
                            }
                            columnModel.ChildFieldKey = fieldVm.UploadProperties.ChildFieldVm.Key;
                            columnList.Add(columnModel);
                        }
                        break;
                    // A reference field becomes a formula column driven by its query snippet and
                    // gets no upload value.
                    case UploadValueType.ReferenceField:
                        {
                            columnModel.ColumnType = ColumnType.CalculatedField;
                            columnModel.CalculationQuerySnippet = fieldVm.UploadProperties.CalculationQuerySnippet;
                            columnList.Add(columnModel);
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // The template wraps the finished query, and its columns follow in the order they were
            // built.
            var uploadTemplate = new UploadTemplate(serverQuery);
            uploadTemplate.Columns.AddRange(columnList);
            return uploadTemplate;
        }

        public static bool CanBuildUploadQuery(IAtlasController atlas, NewUploadQuery query)
        {
            // True only when the check returns no messages.
            return !CheckCanBuildUploadQuery(atlas, query).Any();
        }

        /// <summary>
        /// Returns one message per problem found, and an empty list when the query can be built.
        /// </summary>
        public static List<string> CheckCanBuildUploadQuery(IAtlasController atlas,NewUploadQuery query)
        {
            return ClientQueryVMValidation.CheckUploadQuery(query, atlas);
        }

    }
}
