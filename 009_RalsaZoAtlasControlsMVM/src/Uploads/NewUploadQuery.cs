/*
 * Holds an upload definition that is being edited. That means up to two upload templates, the
 * return field settings and success/failure callbacks, and keeping fields and data sources
 * consistent across templates. Removing a field clears every reference to it: child-field links in
 * all templates and the return field key. Deleting a data source works from the bottom up,
 * removing child sources and fields before the source itself. The static helpers pick a table's
 * default upload fields and build a sample two-template upload query.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Uploads
{
    public class NewUploadQuery : ViewModelBase
    {
        private string _returnFieldInsertLocation;
        public string Title { get; set; }

        public UploadQueryType UploadType { get; set; }

        public NewDataConnection Connection { get; set; }

        /// <summary>
        /// Gives null instead of throwing when fewer templates exist. Template2 likewise needs at
        /// least two.
        /// </summary>
        public UploadQueryTemplate Template1 => UploadTemplates.Count <= 0 ? null : UploadTemplates[0];

        public UploadQueryTemplate Template2 => UploadTemplates.Count <= 1 ? null : UploadTemplates[1];

        public bool IsDisableValidation { get; set; }

        public string ReturnFieldKey { get; set; }

        public string ReturnFieldInsertLocation
        {
            get { return _returnFieldInsertLocation; }
            set { Set(() => ReturnFieldInsertLocation, ref _returnFieldInsertLocation, value); }
        }

        public string SuccessMethodName { get; set; }

        public string FailureMethodName { get; set; }

        readonly List<UploadQueryTemplate> _uploadTemplates = new List<UploadQueryTemplate>();
        public List<UploadQueryTemplate> UploadTemplates => _uploadTemplates;

        MetaDataViewModel _metaData = new MetaDataViewModel();
        /// <summary>
        /// Creates the metadata again if the field has been set to null.
        /// </summary>
        public MetaDataViewModel MetaData => _metaData ?? (_metaData = new MetaDataViewModel());

        public void RemoveField(UploadQueryTemplate template, FieldVM fieldVm)
        {
            template.ServerQueryVm.RemoveField(fieldVm);
            // Other templates can point at this field as a child field. Clearing those links keeps
            // them from holding a field that is no longer in the query.
            foreach(var t in UploadTemplates)
            {
                foreach(var field in t.UploadFields)
                {
                    if(ReferenceEquals(field.UploadProperties.ChildFieldVm, fieldVm))
                    {
                        field.UploadProperties.ChildFieldVm = null;
                    }
                }
            }

            // The comparison is case-sensitive. An empty key is left alone.
            if(!string.IsNullOrEmpty(ReturnFieldKey) && ReturnFieldKey.Equals(fieldVm.Key))
            {
                // reset return field to empty when is the same field
                ReturnFieldKey = string.Empty;
            }
        }

        public void AddField(IAtlasController atlas, UploadQueryTemplate template, FieldVM fieldVm)
        {
            var serverQuery = template.ServerQueryVm;
            // Keeps any upload properties the field already has. Otherwise it builds them from the
            // schema, and the field name must exist in the table or the indexer throws.
            if(fieldVm.UploadProperties == null)
            {
                var entity = atlas.EntityByName(serverQuery.ConnectionName, fieldVm.DataSource.Name);
                var ef = entity.Fields[fieldVm.Name];
                fieldVm.UploadProperties = UploadFieldProperties.Create(template, entity, ef);
            }

            serverQuery.AddField(fieldVm);
        }

        /// <summary>
        /// Update uploads default to the table's unique-key fields, and other upload types default
        /// to its mandatory fields. AutoReport group fields are used when neither kind exists.
        /// Fields already in the query are skipped. A table the schema cannot find throws.
        /// </summary>
        public static void AddDefaultUploadFields(IAtlasController atlas, UploadQueryTemplate uploadTemplate, NewDataSource dataSource)
        {
            var thisUploadTemplate = uploadTemplate;
            var serverQuery = thisUploadTemplate.ServerQueryVm;
            var entity = atlas.EntityByName(serverQuery.ConnectionName, dataSource.Name);
            if (entity != null)
            {
                var entityfields = new List<EntityField>();
                // Lazy, so the unique fields are worked out only when the template is an Update
                // upload.
                var uniqueFields = new Lazy<IList<string>>(() => entity.GetUniqueFields().Select(f => f.GetName()).ToList());
                foreach (var entityField in entity.Fields.Values)
                {
                    if (thisUploadTemplate.UploadType == UploadQueryType.Update)
                    {
                        if (uniqueFields.Value.Contains(entityField.GetName()))
                        {
                            entityfields.Add(entityField);
                        }
                    }
                    else if (entityField.GetIsMandatory())
                    {
                        entityfields.Add(entityField);
                    }
                }

                var autoReportList = entity.GroupFieldsDefault("AutoReport");
                // If nothing was chosen, the AutoReport fields become the defaults. Any that the
                // table's field map lacks are dropped.
                if (entityfields.Count == 0)
                {
                    entityfields = autoReportList.Select(f =>
                    {
                        entity.Fields.TryGetValue(f.GetName(), out var ef);
                        return ef;
                    }).Where(f => f != null).ToList();
                }
                else
                {
                    // Reorders the chosen fields so that those also in AutoReport come first, in
                    // AutoReport order, and the rest follow in table order. For example, chosen
                    // [A, B, C] with AutoReport [C, X, A] gives [C, A, B].
                    var auto = new List<EntityField>();
                    foreach (var autoreport in autoReportList)
                    {
                        var match = entityfields.FirstOrDefault(f => f.GetName().Equals(autoreport.GetName()));
                        if (match != null)
                        {
                            entityfields.Remove(match);
                            auto.Add(match);
                        }
                    }

                    auto.AddRange(entityfields);
                    entityfields = auto;
                }

                for (var i = 0; i < entityfields.Count; i++)
                {
                    var entityField = entityfields[i];
                    // Names are compared ignoring case, so a field already selected under
                    // different casing is not added twice.
                    if (serverQuery.SelectedFields.All(f => !f.Name.Equals(entityField.GetName(),
                        System.StringComparison.InvariantCultureIgnoreCase)))
                    {
                        var f = new FieldVM(dataSource, entityField);
                        f.UploadProperties = UploadFieldProperties.Create(uploadTemplate, entity, entityField);
                        serverQuery.AddField(f);
                    }
                }
            }
            else
            {
                throw new System.NullReferenceException("Unexpected when trying to select default fields for selected table " + dataSource.Name);
            }
        }

        /// <summary>
        /// Both templates share the same server query and the same two UploadColumn objects, so a
        /// change through one template shows in the other.
        /// </summary>
        public static UploadQuery CreateSampleUploadQuery(string title = "")
        {
            var uploadQuery = new UploadQuery();
            uploadQuery.Title = title;
            var serverQuery = new ServerQuery();

            const string dsSystemName = "CustTrans";
            const string dsLabel = "Customer Transactions";
            var ds = DataSource.Create(DataSourceType.Table, dsSystemName, dsLabel);
            var outputFields = new[] { new[] { "AccountNum", "Customer", "String" },
                  new[] { "AmountMST", "Amount", "Real" } };

            var uploadColumns = outputFields.Select(item => FieldOutputField.Create(ds, item[0], item[1], item[2])).Select((item, i) => new UploadColumn(item, i)).ToList();
            // Registers each column's output field on the data source under its key, so the data
            // source and the columns hold the same field objects.
            uploadColumns.ForEach(item => ds.OutputFields[item.Field.Key] = item.Field);

            serverQuery.SetConnection("localhost");
            serverQuery.AddDataSource(ds);
            ds.AddFilter("AccountNum", "Customer", "=AccountNum");
            ds.AddFilter("CustGroup", "Customer group", "=CustGroup");

            var uploadTemplate1 = new UploadTemplate(serverQuery);
            uploadTemplate1.Columns.AddRange(uploadColumns);
            uploadTemplate1.Query = serverQuery;
            uploadQuery.UploadTemplates.Add(uploadTemplate1);

            var uploadTemplate2 = new UploadTemplate(serverQuery);
            uploadTemplate2.Columns.AddRange(uploadColumns);
            uploadTemplate2.Query = serverQuery;
            uploadQuery.UploadTemplates.Add(uploadTemplate2);

            uploadQuery.QueryType = QueryType.SqlStatement;

            return uploadQuery;
        }

        /// <summary>
        /// Children are deleted before their parent, so their fields and child links are cleared
        /// first. Then the parent's own fields are removed through RemoveField, and only after that
        /// the parent itself.
        /// </summary>
        public void DeleteDataSource(UploadQueryTemplate template, NewDataSource dataSource)
        {
            //Remove the child data sources
            foreach (var ds in dataSource.ChildDataSources)
            {
                DeleteDataSource(template, ds);
            }

            // ToList takes a snapshot, so the loop does not enumerate the collection that the
            // removals work on.
            foreach (var field in dataSource.Fields.ToList())
            {
                RemoveField(template, field);
            }

            template.ServerQueryVm.RemoveDataSource(dataSource);
        }
    }
}
