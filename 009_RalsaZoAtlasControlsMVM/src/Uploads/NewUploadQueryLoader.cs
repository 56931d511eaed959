/*
 * Turns a saved upload template into editable view models and flags every table, field and filter
 * that the live schema no longer has. It looks each table up through the controller once per
 * connection and table name, and keeps the result for the life of the loader. The base loader
 * calls the overrides in turn: the data source first, then its fields and filters, then the upload
 * properties. CreateField records each field's schema field and table in two lookups, and
 * CreateUploadFieldProperties later reads them back. OnBuildingTemplate clears those two lookups
 * for each template, but the table cache is kept.
 */
using System;
using System.Collections.Generic;

using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Uploads
{
    public class NewUploadQueryLoader: NewUploadQueryLoaderBase
    {
        /// <summary>
        /// Filled by CreateField and read by CreateUploadFieldProperties. Both lookups use the
        /// FieldVM instance as the key, so the same object must be passed to both calls.
        /// </summary>
        private Dictionary<FieldVM, EntityField> _fieldToEntityFieldLookup = new Dictionary<FieldVM, EntityField>();
        private Dictionary<FieldVM, Entity> _fieldToEntityLookup = new Dictionary<FieldVM, Entity>();

        /// <summary>
        /// Caches tables by connection name, then by table name. A null result is cached as well,
        /// so a table missing from the schema is asked for only once.
        /// </summary>
        readonly Dictionary<string, Dictionary<string, Entity>> EntityLookup =
            new Dictionary<string, Dictionary<string, Entity>>();

        public NewUploadQueryLoader(IAtlasController atlas)
        {
            Atlas = atlas;
        }

        private IAtlasController Atlas { get; set; }

        /// <summary>
        /// Returns null both when the table is unknown and when the table lacks the field. The out
        /// parameter still carries the table, which may be null.
        /// </summary>
        private EntityField GetEntityField(NewDataSource ds, string connectionName, string fieldName, out Entity entity)
        {
            entity = GetEntity(connectionName, ds.Name);
            EntityField entityField = null;
            if (entity != null)
            {
                entity.Fields.TryGetValue(fieldName, out entityField);
            }
            return entityField;
        }

        private Entity GetEntity(string connectionName, string dsName)
        {
            Entity value;
            Dictionary<string, Entity> entityCache;
            if (!EntityLookup.TryGetValue(connectionName, out entityCache))
            {
                entityCache = new Dictionary<string, Entity>();
                EntityLookup.Add(connectionName, entityCache);
            }
            // Whatever EntityByName returns is stored, including null, so later calls with the
            // same names skip the controller.
            if (!entityCache.TryGetValue(dsName, out value))
            {
                value = Atlas.EntityByName(connectionName, dsName);
                entityCache.Add(dsName, value);
            }
            return value;
        }

        /// <summary>
        /// Fresh lookups for each template keep FieldVM keys from an earlier build from piling up.
        /// The table cache stays, because the schema is the same.
        /// </summary>
        protected override void OnBuildingTemplate()
        {
            _fieldToEntityFieldLookup = new Dictionary<FieldVM, EntityField>();
            _fieldToEntityLookup = new Dictionary<FieldVM, Entity>();
        }

        protected override NewDataConnection CreateConnection(string connectionName)
        {
            return NewDataConnection.Create(Atlas.GetService(connectionName));
        }

        protected override FieldVM CreateField(NewDataSource ds, FieldOutputField field)
        {
            Entity entity;
            var ef = GetEntityField(ds, ds.ServerQueryVm.ConnectionName, field.Name, out entity);
            var missing = ef == null;
            var fieldVm = new FieldVM(ds, ef);
            // The field is not in the schema, so there is no schema field to take the name and
            // label from. The saved name is used instead, and its saved label falls back to the
            // name.
            if (missing)
            {
                fieldVm.Name = field.Name;
                fieldVm.SystemLabel = field.GetLabel() ?? field.Name;
            }
            fieldVm.IsMissing = missing;
            // A saved label that starts with "@" is treated as not custom and shows the system
            // label. Any other text is kept as the user's own label.
            fieldVm.CustomDisplayLabel = field.Label.StartsWith("@")
                ? fieldVm.SystemLabel
                : field.Label;
            // Stores the schema field and table even when they are null, so
            // CreateUploadFieldProperties always finds an entry for this field.
            _fieldToEntityFieldLookup.Add(fieldVm, ef);
            _fieldToEntityLookup.Add(fieldVm, entity);
            return fieldVm;
        }

        protected override NewFilter CreateFilter(
            FieldString filterModel, 
            NewDataSource dataSource)
        {
            EntityField ef;
            Entity entity;
            ef = GetEntityField(dataSource, dataSource.ServerQueryVm.ConnectionName, filterModel.Name, out entity);
            var filter = NewFilter.LoadModel(dataSource, filterModel, ef);
            // The filter is marked missing when the field is gone or the whole table is gone.
            filter.IsMissing = ef == null;
            return filter;
        }

        protected override NewDataSource CreateDataSource(string connectionName, DataSource dsm)
        {
            var vm = base.CreateDataSource(connectionName, dsm);
            var entity = GetEntity(connectionName, dsm.Name);
            vm.IsMissing = entity == null;
            vm.LoadDefaultFromEntity(entity);
            return vm;
        }

        /// <summary>
        /// Expects CreateField to have run for this same FieldVM since the last OnBuildingTemplate.
        /// Otherwise the dictionary indexer throws KeyNotFoundException.
        /// </summary>
        protected override UploadFieldProperties CreateUploadFieldProperties(UploadQueryTemplate uploadTemplate, FieldVM uploadFieldVm)
        {
            var entiyField = _fieldToEntityFieldLookup[uploadFieldVm];
            var entity = _fieldToEntityLookup[uploadFieldVm];
            return UploadFieldProperties.Create(uploadTemplate, entity, entiyField);
        }

        protected override List<FieldVM> CreateParentFieldsCallback(NewDataSource dataSource)
        {
            return UploadQueryTemplate.CreateParentFields(Atlas, dataSource);
        }
    }
}
