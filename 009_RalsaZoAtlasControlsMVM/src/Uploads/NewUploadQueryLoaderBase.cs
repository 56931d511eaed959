/*
 * Converts a stored upload query into an editable NewUploadQuery, with one UploadQueryTemplate per
 * stored template. Load checks the template count and connection, then copies the query's
 * settings. For each template, LoadServerQuery rebuilds the query and fills a per-template lookup
 * from stored output fields to field view models, and BuildUploadColumn uses that lookup to attach
 * upload properties to each field. Links to parent or child fields and to auto-increment date
 * columns are queued as actions and run only after every template exists. Subclasses decide how
 * connections, fields, filters and upload properties are created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Uploads
{
    public abstract class NewUploadQueryLoaderBase
    {
        /// <summary>
        /// Maps each stored output field to the view model built for it. It is replaced at the
        /// start of every template, so a template can only look up its own fields.
        /// </summary>
        private Dictionary<FieldOutputField, FieldVM> _outputFieldToFieldLookup;

        /// <summary>
        /// Called once per template, just before that template's query is rebuilt.
        /// </summary>
        protected abstract void OnBuildingTemplate();
        protected abstract NewDataConnection CreateConnection(string connectionName);
        protected abstract FieldVM CreateField(NewDataSource ds, FieldOutputField field);
        protected abstract NewFilter CreateFilter(FieldString filterModel, NewDataSource dataSource);
        protected abstract UploadFieldProperties CreateUploadFieldProperties(UploadQueryTemplate uploadTemplate, FieldVM uploadFieldVm);
        protected abstract List<FieldVM> CreateParentFieldsCallback(NewDataSource dataSource);

        /// <summary>
        /// Throws on a null query, on a journal query without exactly two templates, on an empty
        /// template list, or when the first template has no data connection.
        /// </summary>
        public NewUploadQuery Load(UploadQuery uploadQuery)
        {
            if (uploadQuery == null)
            {
                throw new NullReferenceException("Upload Query cannot be null");
            }

            if (uploadQuery.QueryType == QueryType.JournalHeader && uploadQuery.UploadTemplates.Count != 2)
            {
                throw new IndexOutOfRangeException("A journal upload query must have exactly 2 templates (header and line)");
            }

            // Only an empty template list fails here, whatever the query type.
            if (uploadQuery.UploadTemplates.Count < 1)
            {
                throw new IndexOutOfRangeException("A main table upload query must have exactly 1 template");
            }

            // Only the first template's connection is checked, and it becomes the upload's own
            // connection. Each template's query later creates a connection from its own stored
            // connection.
            var dataConnection = uploadQuery.UploadTemplates.First().Query.DataConnection;

            if (dataConnection == null)
            {
                throw new NullReferenceException("Upload template's data connection cannot be null");
            }

            var newUpload = new NewUploadQuery();
            // Without stored metadata, only the plain instructions text is carried across.
            if (uploadQuery.MetaData == null)
            {
                newUpload.MetaData.Instructions = uploadQuery.Instructions;
            }
            else
            {
                newUpload.MetaData.Load(uploadQuery.MetaData);
            }
            newUpload.IsDisableValidation = uploadQuery.IsDisableValidation;
            newUpload.SuccessMethodName = uploadQuery.SuccessMethodName;
            newUpload.FailureMethodName = uploadQuery.FailureMethodName;
            newUpload.ReturnFieldKey = uploadQuery.ReturnFieldKey;
            newUpload.ReturnFieldInsertLocation = uploadQuery.ReturnFieldInsertLocation;
            newUpload.UploadType = GetViewModelType(uploadQuery.QueryType);
            newUpload.Title = uploadQuery.Title;
            newUpload.Connection = CreateConnection(dataConnection.Name);

            // Actions are keyed by the template they must run against. They are deferred because a
            // line template's columns can refer to fields of the header template.
            var postBuildActionsPerTemplate = new Dictionary<UploadQueryTemplate, List<Action<UploadQueryTemplate>>>();
            for (var i = 0; i < uploadQuery.UploadTemplates.Count; i++)
            {
                _outputFieldToFieldLookup = new Dictionary<FieldOutputField, FieldVM>();

                OnBuildingTemplate();
                
                var uploadTemplate = uploadQuery.UploadTemplates[i];
                var postBuildActions = new List<Action<UploadQueryTemplate>>();

                // LoadServerQuery must run before the column loop, because it fills the lookup
                // that the loop reads.
                var newTemplate = new UploadQueryTemplate(LoadServerQuery(uploadTemplate.Query))
                {
                    UploadType = newUpload.UploadType,
                };

                // Every template after the first gets newUpload.Template1 as its parent, so a
                // journal's line template points at the header.
                if (i > 0)
                {
                    newTemplate.ParentTemplate = newUpload.Template1;
                }

                // Columns that share a field form one group, kept in stored order. For example, a
                // field uploaded into three columns gives one group of three, and the group's
                // first column carries the field's settings.
                var uploadFields = uploadTemplate.Columns.GroupBy(col => col.Field);
                foreach (var uploadFieldGroup in uploadFields)
                {
                    var model = uploadFieldGroup.Key;
                    // Throws KeyNotFoundException if a column names a field that is not among this
                    // template's output fields.
                    var vm = _outputFieldToFieldLookup[model];

                    BuildUploadColumn(newTemplate, vm, uploadFieldGroup.ToList(), postBuildActions);
                    newTemplate.UploadFields.Add(vm);
                }

                postBuildActionsPerTemplate.Add(newTemplate, postBuildActions);

                newUpload.UploadTemplates.Add(newTemplate);

                // If this is an Update, remove all filters that assign '='
                if (uploadQuery.QueryType == QueryType.Update)
                {
                    // The filters are copied into a list first, because matching filters are
                    // removed from their data sources inside the loop.
                    var filters = newTemplate.ServerQueryVm.DataSources.SelectMany(ds => ds.Filters).ToList();

                    foreach (var filter in filters)
                    {
                        // A filter is removed only when its criteria starts with "=", a field with
                        // the filter's name exists, that field is unique, and its upload value
                        // equals the whole criteria string. For example, criteria "=A1" matches
                        // only the value "=A1".
                        if (!filter.Criteria.StartsWith("="))
                        {
                            continue;
                        }
                
                        var ds = filter.DataSource;
                        var uploadField = ds.GetField(filter.Name);

                        if (uploadField == null)
                        {
                            continue;
                        }

                        if (!uploadField.UploadProperties.IsUnique)
                        {
                            continue;
                        }

                        if (!uploadField.UploadProperties.Value.Value.Equals(filter.Criteria))
                        {
                            continue;
                        }

                        ds.RemoveFilter(filter);
                    }
                }
            }

            // Runs once all templates are built, so a deferred lookup can see fields of any
            // template.
            foreach (var postBuildActionsPair in postBuildActionsPerTemplate)
            {
                var inTemplate = postBuildActionsPair.Key;
                var postBuildActions = postBuildActionsPair.Value;
                foreach (var inAction in postBuildActions)
                {
                    inAction(inTemplate);
                }
            }

            return newUpload;
        }

        /// <summary>
        /// Works in two passes: the first creates every data source and links children to parents,
        /// and the second adds filters and fields once all data sources exist. A parent is found in
        /// the query being built, so it must come earlier in DataSourcesList. Otherwise the lookup
        /// gives nothing to read Key from. Adding the same output field model twice throws.
        /// </summary>
        private ServerQueryVM LoadServerQuery(IServerQuery serverModel)
        {
            var query = new ServerQueryVM(default(Guid));

            var connectionName = serverModel.DataConnection.Name;

            query.Connection = CreateConnection(connectionName);

            var newDataSourcesLookup = new Dictionary<DataSource, NewDataSource>();

            foreach (var dsm in serverModel.DataSourcesList)
            {
                var ds = CreateDataSource(connectionName, dsm);

                if (!string.IsNullOrEmpty(dsm.ParentFieldDataSourceKey))
                {
                    var parentModel = query.GetDataSource(dsm.ParentFieldDataSourceKey);
                    ds.ParentFieldName = dsm.ParentFieldName;
                    ds.RelatedFieldName = dsm.RelatedFieldName;
                    var parentVm = query.GetDataSource(parentModel.Key);
                    ds.ParentDataSource = parentVm;
                    parentVm.ChildDataSources.Add(ds);
                }

                query.AddDataSource(ds);
                newDataSourcesLookup.Add(dsm, ds);
            }

            foreach (var dsm in serverModel.DataSourcesList)
            {
                var ds = newDataSourcesLookup[dsm];

                // Only range fields of type FieldString become filters. Other range entries are
                // skipped.
                foreach (var filterModel in dsm.RangeFields.Values.OfType<FieldString>())
                {
                    var filter = CreateFilter(filterModel, ds);
                    ds.AddFilter(filter);
                }

                foreach (var model in dsm.OutputFields.Values)
                {
                    var field = CreateField(ds, model);
                    ds.Fields.Add(field);
                    // This registration is what lets Load find the view model for each upload
                    // column.
                    _outputFieldToFieldLookup.Add(model, field);
                }
            }

            return query;
        }

        /// <summary>
        /// Settings such as mandatory, unique and visible come from the group's first column. The
        /// value type is the first match in this order: parent field, child field, incremental,
        /// multi-column, calculation query, and finally plain value. In every case the properties
        /// are passed to ConfigureUploadField at the end.
        /// </summary>
        private void BuildUploadColumn(UploadQueryTemplate uploadTemplate, FieldVM uploadFieldVm, List<UploadColumn> uploadColumns, List<Action<UploadQueryTemplate>> postBuildActions)
        {
            var col = uploadColumns[0];

            var uploadProperties = CreateUploadFieldProperties(uploadTemplate, uploadFieldVm);
            uploadProperties.IsMandatory = col.IsMandatory;
            uploadProperties.IsUnique = col.GetIsUnique();
            uploadProperties.IsSkipZero = col.GetIsSkipZero();
            uploadProperties.IsDisable = col.GetIsDisable();

            if (col.MetaData == null)
            {
                uploadProperties.MetaData.Instructions = col.GetInstruction();
            }
            else
            {
                uploadProperties.MetaData.Load(col.MetaData);
            }

            uploadFieldVm.UploadProperties = uploadProperties;
            uploadFieldVm.StyleProperties.IsVisible = col.GetIsVisible();

            if (col.HasParentFieldName)
            {
                uploadTemplate.SetFieldValueType(uploadProperties, UploadValueType.ParentField);
                if (col.IsNumberSequence)
                {
                    uploadProperties.IsNumberSequence = col.IsNumberSequence;
                    uploadProperties.NumberSequenceCondition = col.NumberSequenceCondition;
                }

                // The parent field is resolved only after all templates are built. If no parent
                // field has the stored name, a placeholder flagged IsMissing is created on the
                // parent data source, so the stored name is kept and loading does not fail.
                postBuildActions.Add(inTemplate =>
                {
                    var parentFieldVm = inTemplate.GetParentFields(CreateParentFieldsCallback, uploadFieldVm).FirstOrDefault(item => item.Name.Equals(col.ParentFieldName));
                    
                    if (parentFieldVm == null)
                    {
                        // See if this column is just missing...
                        parentFieldVm = new FieldVM(uploadFieldVm.DataSource.ParentDataSource, null)
                        {
                            Name = col.ParentFieldName,
                            IsMissing = true
                        };
                    }

                    uploadProperties.ParentFieldVm = parentFieldVm;
                });
            }
            else if (col.HasChildFieldKey)
            {
                uploadTemplate.SetFieldValueType(uploadProperties, UploadValueType.ChildField);
                if (col.IsNumberSequence)
                {
                    uploadProperties.IsNumberSequence = col.IsNumberSequence;
                    uploadProperties.NumberSequenceCondition = col.NumberSequenceCondition;
                }

                // The child field is matched by key or by name, ignoring case. Unlike a parent
                // field, a child field that is not found throws and stops the whole load.
                postBuildActions.Add(inTemplate =>
                {
                    var childFieldVm = inTemplate.GetChildFields(uploadFieldVm).FirstOrDefault(item => item.Key.Equals(col.ChildFieldKey, StringComparison.InvariantCultureIgnoreCase) || item.Name.Equals(col.ChildFieldKey, StringComparison.InvariantCultureIgnoreCase));

                    if (childFieldVm == null)
                    {
                        throw new Exception(string.Format("Child fieldVm '{0}' was not found", col.ChildFieldKey));
                    }

                    uploadProperties.ChildFieldVm = childFieldVm;
                });
            }
            else if (col.Incremental)
            {
                uploadTemplate.SetFieldValueType(uploadProperties, UploadValueType.Incremental);
                uploadProperties.Value.Value = col.UploadValue;
            }
            else if (col.IsNumColumnsSet)
            {
                uploadTemplate.SetFieldValueType(uploadProperties, UploadValueType.MultiColumns);

                var numColumns = col.NumColumns;
                // The column count is set on the whole template as well as on this field's
                // properties.
                uploadTemplate.SetNumColumns(numColumns);

                if (!string.IsNullOrEmpty(col.StartDateFieldKey))
                {
                    // The start date field is found by exact key among the template's upload
                    // fields, and First throws if none matches. This step is deferred because that
                    // field may be built after this one.
                    postBuildActions.Add(inTemplate =>
                    {
                        var startDateFieldVm = inTemplate.UploadFields.First(col2 => col2.Key.Equals(col.StartDateFieldKey));
                        startDateFieldVm.UploadProperties.IsAutoIncrementDate = true;
                        startDateFieldVm.UploadProperties.DatePeriod = col.Period;
                        startDateFieldVm.UploadProperties.DatePeriodCount = col.PeriodCount;
                        inTemplate.SetAutoIncrementDateColumn(startDateFieldVm);
                    });
                }

                uploadProperties.SetMultiColumns(numColumns);

                // Copies one value per stored column, only up to the smaller of the value count
                // and the column count. For example, with numColumns 3 and only two stored
                // columns, the third value is left as SetMultiColumns made it.
                for (var i = 0; i < numColumns; i++)
                {
                    if (i >= uploadProperties.Values.Count || i >= uploadColumns.Count)
                    {
                        continue;
                    }

                    uploadProperties.Values[i].Value = uploadColumns[i].UploadValue;
                }
            }
            else if (col.GetCalculationQuery() != null)
            {
                uploadTemplate.SetFieldValueType(uploadProperties, UploadValueType.ReferenceField);
                uploadProperties.CalculationQuerySnippet = col.CalculationQuerySnippet;
            }
            else
            {
                uploadTemplate.SetFieldValueType(uploadProperties, UploadValueType.Value);
                if (col.IsNumberSequence)
                {
                    uploadProperties.IsNumberSequence = col.IsNumberSequence;
                    uploadProperties.NumberSequenceCondition = col.NumberSequenceCondition;
                }
                uploadProperties.Value.Value = col.UploadValue;
            }

            uploadTemplate.ConfigureUploadField(uploadProperties);
        }

        /// <summary>
        /// Both Journal and ContactPerson map to Journal. Any other unlisted type throws.
        /// </summary>
        private UploadQueryType GetViewModelType(QueryType uploadType)
        {
            switch (uploadType)
            {
                case QueryType.Insert:
                    return UploadQueryType.Append;
                case QueryType.Replace:
                    return UploadQueryType.FindReplace;
                case QueryType.Update:
                    return UploadQueryType.Update;
                case QueryType.JournalHeader:
                case QueryType.ContactPerson:
                    return UploadQueryType.Journal;
                default:
                    throw new ArgumentOutOfRangeException("Unknown upload type: " + uploadType);
            }
        }

        /// <summary>
        /// By default this builds straight from the stored model and does not use connectionName.
        /// Subclasses can override it.
        /// </summary>
        protected virtual NewDataSource CreateDataSource(string connectionName, DataSource dsm)
        {
            return NewDataSource.BuildFromModel(dsm);
        }
    }
}
