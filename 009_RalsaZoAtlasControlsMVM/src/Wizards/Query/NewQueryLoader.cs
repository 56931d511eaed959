/*
 * Turns saved query models into view-model objects by filling in the creation hooks of
 * NewQueryLoaderBase. Each data source, field and filter is checked against entity metadata
 * fetched through the callback. Entities are fetched once per connection and data source name and
 * then cached for the loader's lifetime. Anything without matching metadata is still created but
 * flagged IsMissing instead of failing. Loading throws only when a data source names a connection
 * the callback does not list as available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.Query;


namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    public class NewQueryLoader : NewQueryLoaderBase
    {
        private NewQueryLoader(INewQueryLoaderCallback callback)
        {
            Callback = callback;
        }

        public static NewQueryLoader Create(INewQueryLoaderCallback callback)
        {
            return new NewQueryLoader(callback);
        }

        public static NewQueryLoader Create(IAtlasController atlas)
        {
            return new NewQueryLoader(new AtlasNewQueryLoaderCallback(atlas));
        }

        INewQueryLoaderCallback Callback { get; set; }

        /// <summary>
        /// Two-level cache keyed by connection name, then data source name; null results are stored
        /// too, so an unknown entity is requested only once.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, Entity>> EntityLookup = new Dictionary<string, Dictionary<string, Entity>>();

        /// <summary>
        /// A filter whose field is absent from the entity is loaded anyway and marked missing.
        /// </summary>
        protected override NewFilter CreateFilter(FieldString filterModel, NewDataSource ds)
        {
            var fieldName = filterModel.Name;
            var entityField = GetEntityField(ds, fieldName);
            var filter = NewFilter.LoadModel(ds, filterModel, entityField);
            filter.IsMissing = entityField == null;
            return filter;
        }

        /// <summary>
        /// A missing field has no entity field to take its name and label from, so both come from
        /// the saved model, with the name as the label fallback.
        /// </summary>
        protected override FieldVM CreateOutputField(NewDataSource ds, FieldOutputField outputModel)
        {
            var fieldName = outputModel.Name;
            var entityField = GetEntityField(ds, fieldName);
            var isMissing = entityField == null;
            var field = new FieldVM(ds, entityField);
            if (isMissing)
            {
                field.Name = fieldName;
                field.SystemLabel = outputModel.GetLabel() ?? fieldName;
            }
            
            field.IsMissing = isMissing;
            return field;
        }

        EntityField GetEntityField(NewDataSource ds, string fieldName)
        {
            var entity = GetEntity(ds.ServerQueryVm.ConnectionName, ds.Name);
            EntityField entityField = null;
            entity?.Fields.TryGetValue(fieldName, out entityField);
            return entityField;
        }

        Entity GetEntity(string connectionName, string dsName)
        {
            if (!EntityLookup.TryGetValue(connectionName, out var dataSources))
            {
                dataSources = new Dictionary<string, Entity>();
                EntityLookup.Add(connectionName, dataSources);
            }

            if (!dataSources.TryGetValue(dsName, out var entity))
            {
                entity = Callback.EntityByName(connectionName, dsName);
                dataSources.Add(dsName, entity);
            }

            return entity;
        }

        protected override NewDataConnection CreateConnection(string connectionName)
        {
            return NewDataConnection.Create(Callback.GetService(connectionName));
        }

        /// <summary>
        /// Connection names are compared case-insensitively; an unlisted connection throws before
        /// any data source is built.
        /// </summary>
        protected override NewDataSource CreateDataSource(string connectionName, DataSource dataSource)
        {
            var availableServices = Callback.GetAvailableService();
            if(!availableServices.Any(r=>string.Equals(r, connectionName, StringComparison.CurrentCultureIgnoreCase)))
            {
                throw new Exception($"Connection: {connectionName}, is not available, please login to the dataservice.");
            }
            var ds = base.CreateDataSource(connectionName, dataSource);
            var entity = GetEntity(connectionName, ds.Name);
            
            ds.IsMissing = entity == null;
            ds.LoadDefaultFromEntity(entity);
            return ds;
        }

        protected override bool IsLoadFilterGeneration()
        {
            return Callback.IsLoadFilterGeneration();
        }

        /// <summary>
        /// Uses the field's own connection when it has one; otherwise the first non-empty
        /// connection among the client query's server queries.
        /// </summary>
        protected override void ResolveColumnLabel(IOutputField outputField, string customLabel, string customDisplayLabel)
        {
            var connectionName = (outputField as FieldVM)?.DataSource?.ServerQueryVm?.ConnectionName;
            if (string.IsNullOrEmpty(connectionName))
                connectionName = ClientQueryVm.ServerQueryVms.Select(query => query.ConnectionName).FirstOrDefault(con => !string.IsNullOrEmpty(con));

            NewQueryHelper.SetCustomLabel(outputField, customLabel, connectionName, Callback.ResolveLabel);
        }
    }
}
