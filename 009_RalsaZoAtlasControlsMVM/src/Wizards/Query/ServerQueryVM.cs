/*
 * Holds one server query: its connection, the tree of data sources with their filters and fields,
 * the flat list of selected fields, and its relation. Data sources live in a private list exposed
 * read-only. Every change to that list, or to any data source's filters, re-collects all filters
 * into FilterGenerationTemplate and notifies the owning ClientQueryVm. Assigning a connection
 * wipes fields, filters and data sources, so data sources must be added after Connection is set.
 * Fields are kept both in SelectedFields and in their data source's Fields, and AddField,
 * RemoveField and DeleteDataSource update both together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.FilterGeneration.Model;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;


namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    #region Server Query View Model

    public class ServerQueryVM
    {
        public Guid Id { get; } = Guid.NewGuid();

        public Guid ServerQueryId => ServerQuery?.Id ?? Guid.Empty;

        public Guid MasterQueryVmId { get; }

        public IServerQuery ServerQuery { get; set; }

        private ObservableCollection2<NewDataSource> InternalDataSources { get; } = new ObservableCollection2<NewDataSource>();

        private NewDataConnection _connection;

        public NewFilterGenerationTemplate FilterGenerationTemplate { get; set; } = new NewFilterGenerationTemplate();

        /// <summary>
        /// CollectionChangedEventManager subscribes with weak events. The explicit first call hooks
        /// filters and pushes the initial empty filter set before any change occurs.
        /// </summary>
        public ServerQueryVM(Guid masterQueryVmId = default(Guid))
        {
            MasterQueryVmId = masterQueryVmId;
            Properties = new QueryProperties();
            SelectedFields = new ObservableCollection2<FieldVM>();
            DataSources = new ReadOnlyObservableCollection<NewDataSource>(InternalDataSources);

            CollectionChangedEventManager.AddHandler(DataSources, OnDataSourcesChanged);
            OnDataSourcesChanged();
        }

        void OnDataSourcesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnDataSourcesChanged();
        }

        void OnDataSourceFilterChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnDataSourceFilterChanged();
        }

        /// <summary>
        /// Removing before adding keeps exactly one filter handler per data source, because this
        /// runs again on every change to the data source list.
        /// </summary>
        void OnDataSourcesChanged()
        {
            foreach (var ds in DataSources)
            {
                CollectionChangedEventManager.RemoveHandler(ds.Filters, OnDataSourceFilterChanged);
                CollectionChangedEventManager.AddHandler(ds.Filters, OnDataSourceFilterChanged);
            }

            OnDataSourceFilterChanged();
        }

        /// <summary>
        /// Recomputes the full filter list across all data sources on each change instead of
        /// applying only the single change.
        /// </summary>
        void OnDataSourceFilterChanged()
        {
            var filters = GetFilters().ToList();
            FilterGenerationTemplate.OnFiltersChanged(filters);
            ClientQueryVm?.OnQueryFiltersChanged(this);
        }

        public ReadOnlyObservableCollection<NewDataSource> DataSources { get; }

        public IEnumerable<NewFilter> GetFilters()
        {
            return DataSources.SelectMany(ds => ds.Filters);
        }

        /// <summary>
        /// Any assignment, even of the same connection, clears selected fields, generated filters
        /// and all data sources.
        /// </summary>
        public NewDataConnection Connection
        {
            get => _connection;
            set
            {
                _connection = value;
                ClearDataSources();
            }
        }

        public ServiceViewModel CacheService { get; set; }

        public ObservableCollection2<FieldVM> SelectedFields { get; }

        private NewRelation _relation;

        /// <summary>
        /// Keeps the relation's back reference in step: the old relation is detached and the new
        /// one points at this query.
        /// </summary>
        public NewRelation Relation
        {
            get => _relation;
            set
            {
                var old = _relation;
                var tmp = value;
                if (old != null)
                {
                    old.ServerQueryVm = null;
                }

                _relation = tmp;

                if (tmp != null)
                {
                    tmp.ServerQueryVm = this;
                }
            }
        }

        void ResetFields()
        {
            SelectedFields.Clear();
        }

        public NewDataSource PrimaryDataSource => DataSources.FirstOrDefault();

        public string ConnectionName => Connection?.Name;

        public ClientQueryVM ClientQueryVm { get; set; }

        public NewDataSource GetDataSource(string dsKey)
        {
            return DataSources.FirstOrDefault(ds => ds.Key.Equals(dsKey));
        }

        /// <summary>
        /// For Balance and ReportSummary queries, a numeric field defaults to Sum aggregation. The
        /// field is stamped with ServerQueryId, which is Guid.Empty while no ServerQuery is set.
        /// </summary>
        public void AddField(FieldVM fieldVm)
        {
            var dataSource = fieldVm.DataSource;
            if (Type == QueryPresentationType.Balance || Type == QueryPresentationType.ReportSummary)
            {
                if (fieldVm.IsNumeric)
                    fieldVm.DataProperties.Aggregation = Aggregation.Sum;
            }

            fieldVm.ServerQueryId = ServerQueryId;
            SelectedFields.Add(fieldVm);
            dataSource.Fields.Add(fieldVm);
        }

        /// <summary>
        /// Creates a child data source linked to its parent by the two field names, then registers
        /// it both under the parent and in this query; parentDataSource must not be null.
        /// </summary>
        public NewDataSource AddMainTable(NewDataSource parentDataSource, string dsName, string dsLabel, DataSourceType dsType,
            string parentFieldName, string relatedFieldName)
        {
            var dataSource = new NewDataSource
            {
                Name = dsName,
                Label = dsLabel,
                SystemLabel = dsLabel,
                DsType = dsType,
                ParentDataSource = parentDataSource,
                ParentFieldName = parentFieldName,
                RelatedFieldName = relatedFieldName,
            };

            parentDataSource.ChildDataSources.Add(dataSource);
            AddDataSource(dataSource);

            return dataSource;
        }

        /// <summary>
        /// The owner is set even when a data source with the same Key already exists, but only the
        /// first one with a given Key is listed.
        /// </summary>
        public void AddDataSource(NewDataSource dataSource)
        {
            dataSource.ServerQueryVm = this;
            var key = dataSource.Key;

            if (GetDataSource(key) == null)
            {
                InternalDataSources.Add(dataSource);
            }
        }

        public void RemoveDataSource(NewDataSource dataSource)
        {
            InternalDataSources.Remove(dataSource);
        }

        void ClearDataSources()
        {
            ResetFields();
            FilterGenerationTemplate.ClearFilters();
            InternalDataSources.Clear();
        }

        public void RemoveField(FieldVM fieldVm)
        {
            SelectedFields.Remove(fieldVm);
            fieldVm.DataSource.Fields.Remove(fieldVm);
        }

        /// <summary>
        /// The DuplicateLookup shared by the data sources and the relation maps each original to
        /// its copy, so the copied relation and selected fields refer to the copied objects. A
        /// query without a relation gets a new relation holding one empty field join.
        /// </summary>
        public ServerQueryVM Duplicate()
        {
            var o = new ServerQueryVM(MasterQueryVmId);
            o.Connection = Connection.Duplicate();
            o.Type = Type;

            var lookup = new DuplicateLookup();

            foreach (var ds in DataSources.Select(ds => ds.Duplicate(lookup)))
            {
                o.AddDataSource(ds);
            }

            if (Relation != null)
            {
                o.Relation = Relation.Duplicate(lookup);
            }
            else
            {
                var relation = new NewRelation();
                relation.FieldJoins.Add(new NewFieldJoin());
                o.Relation = relation;
            }

            // Relies on the lookup holding a copy of every selected field, which comes from
            // duplicating its data source.
            o.SelectedFields.AddRange(SelectedFields.Select(field1 => lookup.FieldsLookup[field1]));

            return o;
        }

        /// <summary>
        /// Clearing first makes the given data source the only one and therefore the primary one.
        /// </summary>
        public void SetPrimaryDataSource(NewDataSource dataSource)
        {
            ClearDataSources();
            AddDataSource(dataSource);
        }

        /// <summary>
        /// For each data source, the entity is looked up under the new connection. Without an
        /// entity, the data source and all its fields and filters are marked missing. Otherwise
        /// each field and filter is marked missing when the entity lacks a field of that name, and
        /// takes that entity field's type when it has one. ClientQueryVm is notified only when no
        /// exception occurs.
        /// </summary>
        public void ChangeConnection(IAtlasController atlas, ServiceViewModel service)
        {
            _connection = service.CreateNewDataConnection();
            try
            {
                foreach (var newDataSource in DataSources)
                {
                    var entity = atlas.EntityByName(Connection.Name, newDataSource.Name);
                    if (entity == null)
                    {
                        newDataSource.IsMissing = true;
                        foreach (var field in newDataSource.Fields)
                        {
                            field.IsMissing = true;
                        }

                        foreach (var filter in newDataSource.Filters)
                        {
                            filter.IsMissing = true;
                        }

                        continue;
                    }


                    newDataSource.IsMissing = false;

                    foreach (var field in newDataSource.Fields)
                    {
                        entity.Fields.TryGetValue(field.Name, out var entityField);
                        field.IsMissing = entityField == null;
                        if (entityField != null)
                        {
                            field.Type = entityField.GetFieldType();
                        }
                    }

                    foreach (var filter in newDataSource.Filters)
                    {
                        entity.Fields.TryGetValue(filter.Name, out var entityField);
                        filter.IsMissing = entityField == null;
                        if (entityField != null)
                        {
                            filter.Type = entityField.GetFieldType();
                        }
                    }
                }
            }
            catch
            {
                // Any failure marks every data source, field and filter missing before rethrowing,
                // so none is left flagged as valid.
                foreach (var newDataSource in DataSources)
                {
                    newDataSource.IsMissing = true;
                    foreach (var field in newDataSource.Fields)
                    {
                        field.IsMissing = true;
                    }

                    foreach (var filter in newDataSource.Filters)
                    {
                        filter.IsMissing = true;
                    }
                }
                throw;
            }

            ClientQueryVm?.OnConnectionChanged();
        }

        /// <summary>
        /// Depth-first, so children are deleted before their parent. Filters and fields are copied
        /// to lists because removing them changes the collections being walked.
        /// </summary>
        public void DeleteDataSource(NewDataSource dataSource)
        {
            foreach (var ds in dataSource.ChildDataSources)
            {
                DeleteDataSource(ds);
            }

            foreach (var filter in dataSource.Filters.ToList())
            {
                dataSource.RemoveFilter(filter);
            }

            foreach (var field in dataSource.Fields.ToList())
            {
                RemoveField(field);
            }

            InternalDataSources.Remove(dataSource);
        }

        public string Title { get; set; }
        public QueryPresentationType Type { get; set; }

        public bool IsFormula => Type == QueryPresentationType.Balance || Type == QueryPresentationType.Table;

        public QueryProperties Properties { get; set; }

        /// <summary>
        /// A null filter is ignored; otherwise the filter is dropped from both the data source and
        /// the generated-filter template.
        /// </summary>
        public void RemoveFilter(NewDataSource dataSource, NewFilter filter)
        {
            if (filter != null)
            {
                dataSource.InternalFilters.Remove(filter);
                FilterGenerationTemplate.RemoveFilter(filter);
            }
        }
    }

    #endregion
}
