/*
 * Backs a wizard page that gives each table of a query its own field-selector page, arranged in a
 * parent/child tree that mirrors the data-source joins. The constructor builds one selector per
 * table, links children to their parents, and wires navigation changes so all bindings refresh and
 * only the shown selector is flagged active. Joining a table creates its data source and selector
 * once, under a derived key, reports it through the callback and then shows that page. Deleting a
 * table removes its whole subtree and falls back to the first remaining page. Static helpers
 * rebuild table trees from a saved query's output fields or filters and check whether the
 * connection allows manual joins.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Client.Shared;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.CommonClient.WPF;
using RalsaZo.Atlas.Contracts;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using CollectionChangedEventManager = System.Collections.Specialized.CollectionChangedEventManager;
using NotifyCollectionChangedEventArgs = System.Collections.Specialized.NotifyCollectionChangedEventArgs;
using PropertyChangedEventManager = System.ComponentModel.PropertyChangedEventManager;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.AddMoreFields
{
    public class AddMoreFieldsViewModel : GalaSoft.MvvmLight.ViewModelBase, IHelpSource, IDataSourceFieldSelectorCallback
    {
        /// <summary>
        /// Flat list of every selector in creation order, while the tree lives in each selector's
        /// Parent and ChildSelectors. Newly joined tables are appended, so index 0 stays the first
        /// table passed in; the constructor and DeleteTable use it as the root page.
        /// </summary>
        private ObservableCollection<DataSourceFieldSelectorViewModel> DataSourceFieldSelectors { get; } = new ObservableCollection<DataSourceFieldSelectorViewModel>();

        /// <summary>
        /// Each table's parent must appear earlier in tables than the table itself, because the
        /// parent is searched only among selectors added so far.
        /// </summary>
        public AddMoreFieldsViewModel(ServiceViewModel service, IAddMoreFieldsCallback callback, List<TableInfo> tables)
        {
            Service = service;
            // The busy cursor stays up for the whole construction and is released when the using
            // block ends.
            using (new BusyCursor())
            {
                Callback = callback;
                Help = Callback == null ? null : HelpViewModel.CreateFeatureHelp(Callback.Atlas, HelpFeatureCodes.AddMore.Fields);
                foreach (TableInfo table in tables)
                {
                    DataSourceFieldSelectorViewModel selector = new DataSourceFieldSelectorViewModel(table, this);
                    DataSourceFieldSelectors.Add(selector);
                    if (table.ParentDataSource != null)
                    {
                        //this support ds business query where we don't preserve the order of the data sources
                        var parentSelector = DataSourceFieldSelectors.FirstOrDefault(candidate => candidate.Table.Key.Equals(table.ParentDataSource.Key));
                        // Reached when a child comes before its parent in the list or its parent
                        // is absent; the message carries both keys.
                        if (parentSelector == null) throw new Exception($"Parent data source not found. {table.Key}, {table.ParentDataSource.Key}");
                        parentSelector.ChildSelectors.Add(selector);
                        selector.Parent = parentSelector;
                    }
                }

                Navigation = new Navigation();
                // An empty property name tells WPF bindings that every property changed, so any
                // change to the page list refreshes the whole view. The weak event managers avoid
                // a strong handler reference from Navigation to this view model.
                CollectionChangedEventManager.AddHandler(Navigation.Pages, (a, b) => { RaisePropertyChanged(string.Empty); });
                // Reacts to any Navigation property change, because string.Empty subscribes to all
                // names. It then re-syncs the IsActive flags to whatever page Navigation now
                // reports as active.
                PropertyChangedEventManager.AddHandler(Navigation, (a, b) =>
                {
                    RaisePropertyChanged(string.Empty);
                    UpdateActiveSelector(ActiveDataSourceFieldSelector);
                }, string.Empty);

                // Only the first selector is pushed, so the wizard opens on the root table rather
                // than a joined child.
                var rootSelector = DataSourceFieldSelectors.FirstOrDefault();
                if (rootSelector != null)
                {
                    Navigation.Push(rootSelector);
                    Navigation.SetActive(rootSelector, false);
                }
            }
        }

        public ServiceViewModel Service { get; }

        private IAddMoreFieldsCallback Callback { get; set; }

        public IAtlasController Atlas => Callback.Atlas;

        public string Connection => Service.Name;

        /// <summary>
        /// Find the selector associated with this table. Raise the page being navigated
        /// </summary>
        public void NavigateTable(TableInfo table)
        {
            // When no selector has the key, null is passed on, and NavigateSelector then leaves an
            // empty page list with no active page.
            var selector = DataSourceFieldSelectors.FirstOrDefault(ds => ds.Table.Key.Equals(table.Key));
            NavigateSelector(selector);
        }

        private void NavigateSelector(DataSourceFieldSelectorViewModel selector)
        {
            // Walks Parent links up to the root, inserting each at the front so the list reads
            // root-first. For example, child C of B of root A yields [A, B, C], which becomes the
            // breadcrumb trail.
            List<DataSourceFieldSelectorViewModel> lineage = new List<DataSourceFieldSelectorViewModel>();
            for (DataSourceFieldSelectorViewModel current = selector; current != null; current = current.Parent)
            {
                lineage.Insert(0, current);
            }

            // Replaces the trail entirely instead of pushing, so jumping to an unrelated branch
            // never leaves pages from the previous branch.
            Navigation.Pages.Clear();
            Navigation.Pages.AddRange(lineage);
            Navigation.Active = selector;
        }


        /// <summary>
        /// Change the IsActive property. There is only ever one that is Active
        /// </summary>
        private void UpdateActiveSelector(DataSourceFieldSelectorViewModel selector)
        {
            // Clears every flag first so at most one selector is active; a null selector leaves
            // none active.
            foreach (DataSourceFieldSelectorViewModel child in DataSourceFieldSelectors)
            {
                child.IsActive = false;
            }

            if (selector != null)
            {
                selector.IsActive = true;
            }
        }

        /// <summary>
        /// Null when nothing is active or the active page is not a field selector.
        /// </summary>
        public DataSourceFieldSelectorViewModel ActiveDataSourceFieldSelector => Navigation.Active as DataSourceFieldSelectorViewModel;

        public Navigation Navigation { get; set; }

        /// <summary>
        /// Hands selectors the outer wizard's navigation, separate from this page's own Navigation.
        /// </summary>
        Navigation IDataSourceFieldSelectorCallback.RootNavigation => Callback.RootNavigation;

        /// <summary>
        /// Design-time instance with three selectors, where the first is the parent of the other
        /// two, showing the first two pages with the second active. Any failure is rethrown as a
        /// plain Exception whose message holds the full text of the original, stack trace included.
        /// </summary>
        public static AddMoreFieldsViewModel Sample
        {
            get
            {
                try
                {
                    AddMoreFieldsViewModel vm = new AddMoreFieldsViewModel(ServiceBaseViewModel.CreateServiceSample(DataPlatform.Ax7, "localhost"), null, new List<TableInfo>());

                    string[][] samples =
                    {
                        new string[]{"CustTrans","Customer Transactions"},
                        new string[]{"CustTable", "Customers"},
                        new string[]{"CustGroup", "Customer Groups"}
                    };

                    //create the selectors
                    foreach (string[] sample in samples)
                    {
                        var selector = DataSourceFieldSelectorViewModel.CreateSample(sample[0], sample[1]);
                        vm.DataSourceFieldSelectors.Add(selector);
                    }

                    //add the first two levels
                    vm.DataSourceFieldSelectors[0].Table.ChildDataSources.Add(vm.DataSourceFieldSelectors[1].Table);
                    vm.DataSourceFieldSelectors[0].Table.ChildDataSources.Add(vm.DataSourceFieldSelectors[2].Table);
                    vm.DataSourceFieldSelectors[1].Parent = vm.DataSourceFieldSelectors[0];
                    vm.DataSourceFieldSelectors[2].Parent = vm.DataSourceFieldSelectors[0];

                    //display the first two
                    vm.Navigation.Push(vm.DataSourceFieldSelectors[0]);
                    vm.Navigation.Push(vm.DataSourceFieldSelectors[1]);
                    vm.Navigation.Active = vm.DataSourceFieldSelectors[1];
                    return vm;
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception(ex.ToString());
                }

            }
        }

        /// <summary>
        /// A new command object is built on every read. CanExecute is false for a null selector,
        /// and navigation errors are shown to the user instead of propagating.
        /// </summary>
        public RelayCommand<DataSourceFieldSelectorViewModel> NavigateCommand
        {
            get
            {
                return new RelayCommand<DataSourceFieldSelectorViewModel>(selector =>
                {
                    try
                    {
                        NavigateSelector(selector);
                    }
                    catch (Exception ex)
                    {
                        Atlas.View.ShowErrorMessage("Failed to navigate to table", ex);
                    }
                }, selector => selector != null);
            }
        }

        /// <summary>
        /// Lazy iterator, so nothing is looked up until the result is enumerated, and parent links
        /// form only as the sequence is walked. Each data source's ParentDataSource must come
        /// earlier in the list or the cache lookup throws KeyNotFoundException. A data source
        /// listed twice makes cache.Add throw ArgumentException. Fields keep the saved query's
        /// order.
        /// </summary>
        public static IEnumerable<TableInfo> BuildOutputFields(IAtlasController atlas, string connection, IList<NewDataSource> dataSources)
        {
            Dictionary<NewDataSource, TableInfo> cache = new Dictionary<NewDataSource, TableInfo>();
            foreach (var ds in dataSources)
            {
                // When this returns null, the table is marked missing and every field below
                // becomes a placeholder.
                Entity entity = atlas.EntityByName(connection, ds.Name);

                TableInfo table = new TableInfo(entity, ds)
                {
                    IsMissing = entity == null
                };

                //Materialize the fields in the same order
                var fields = new List<FieldInfo>();
                foreach (FieldVM field in ds.Fields)
                {
                    //find the entity field and clone that
                    FieldInfo tableField = null;
                    if (entity != null)
                    {
                        // TryGetValue leaves entityField null when the name is absent, which falls
                        // through to the placeholder branch.
                        entity.Fields.TryGetValue(field.Name, out var entityField);
                        if (entityField != null)
                        {
                            // Copies the entity's field definition but keeps the saved query's
                            // IsInUse flag.
                            tableField = new FieldInfo(table, entityField)
                            {
                                IsInUse = field.IsInUse
                            };
                        }
                    }

                    //create a new field if that one wasn't found
                    if (tableField == null)
                    {
                        // Placeholder for a field the entity no longer has, built only from the
                        // saved name, label and in-use flag so it can still be listed.
                        tableField = new FieldInfo(table, null)
                        {
                            Name = field.Name,
                            Label = field.DisplayLabel,
                            IsInUse = field.IsInUse
                        };
                    }

                    fields.Add(tableField);
                }
                table.Fields.AddRange(fields);

                if (ds.ParentDataSource != null)
                {
                    // Links the new table under the TableInfo already built for its parent, in
                    // both directions.
                    var parentTable = cache[ds.ParentDataSource];
                    table.ParentDataSource = parentTable;
                    parentTable.ChildDataSources.Add(table);
                }

                // Cached after linking so later children in the list can find this table as their
                // parent.
                cache.Add(ds, table);
                yield return table;
            }
        }

        /// <summary>
        /// Same rebuilding as BuildOutputFields, with the same ordering and duplicate rules, but
        /// the fields come from the data source's filters. Matched entity fields carry no IsInUse
        /// value from the query, and placeholders take the filter's label.
        /// </summary>
        public static IEnumerable<TableInfo> BuildFilters(IAtlasController atlas, string connection, IList<NewDataSource> dataSources)
        {
            Dictionary<NewDataSource, TableInfo> cache = new Dictionary<NewDataSource, TableInfo>();
            foreach (var ds in dataSources)
            {
                Entity entity = atlas.EntityByName(connection, ds.Name);

                TableInfo table = new TableInfo(entity, ds)
                {
                    IsMissing = entity == null
                };

                //Materialize the fields in the same order
                var fields = new List<FieldInfo>();
                foreach (NewFilter filter in ds.Filters)
                {
                    //find the entity field and clone that
                    FieldInfo tableField = null;
                    if (entity != null)
                    {
                        entity.Fields.TryGetValue(filter.Name, out var entityField);
                        if (entityField != null)
                        {
                            tableField = new FieldInfo(table, entityField);
                        }
                    }

                    //create a new field if that one wasn't found
                    if (tableField == null)
                    {
                        tableField = new FieldInfo(table, null)
                        {
                            Name = filter.Name,
                            Label = filter.Label
                        };
                    }

                    fields.Add(tableField);
                }
                table.Fields.AddRange(fields);

                if (ds.ParentDataSource != null)
                {
                    var parentTable = cache[ds.ParentDataSource];
                    table.ParentDataSource = parentTable;
                    parentTable.ChildDataSources.Add(table);
                }

                cache.Add(ds, table);
                yield return table;
            }
        }

        /// <summary>
        /// Wide modal pane 500 units high. Escape is disabled, so the pane does not close from the
        /// keyboard.
        /// </summary>
        public static ShowDialogParameter GetDialogParameter(object viewmodel)
        {
            return ShowDialogParameter.CreateWidePaneModal(viewmodel)
                .SetHeight(500)
                .CloseOnEscape(false);
        }

        public HelpViewModel Help { get; set; }

        public bool IsNumericOnly => Callback.IsNumericOnly;

        /// <summary>
        /// Field changes are only forwarded, so the owning callback decides how the query changes.
        /// </summary>
        public void OnFieldRemoved(FieldInfo fieldInfo, TableInfo table)
        {
            Callback.OnFieldRemoved(fieldInfo, table);
        }

        void IDataSourceFieldSelectorCallback.OnFieldAdded(FieldInfo fieldInfo, TableInfo table)
        {
            Callback.OnFieldAdded(fieldInfo, table);
        }

        /// <summary>
        /// The child key is derived from the source table's key, the target's data-source type and
        /// its name. If a selector with that key already exists, no second join is made and the
        /// existing page is simply shown, with the new join fields and mode left unapplied.
        /// </summary>
        void IDataSourceFieldSelectorCallback.JoinTable(DataSourceFieldSelectorViewModel selector, TableInfo sourceTable, string sourceField, Entity targetTable, string targetField, DataSourceJoinMode joinMode, DataSourceFetchMode fetch)
        {
            string parentKey = sourceTable.Key;
            string targetName = targetTable.GetName();
            string targetLabel = targetTable.GetLabel();
            var targetDsType = targetTable.DsType;
            NewDataSource parentDataSource = sourceTable.Info;
            string parentFieldName = sourceField;
            string relatedFieldName = targetField;

            // Same key rule as the existing child selectors, so one target joined twice under the
            // same parent maps to one page.
            string mainDsKey = Constants.CreateChildDataSourceKey(parentKey, targetTable.DsType, targetName);
            var existingSelector = DataSourceFieldSelectors.FirstOrDefault(ds => ds.Table.Key.Equals(mainDsKey));
            if (existingSelector == null)
            {
                //Create a new datasource and tableinfo and tell the outside world about it so that we can include a result set
                NewDataSource ds = new NewDataSource()
                {
                    Name = targetName,
                    SystemLabel = targetLabel,
                    DsType = targetDsType,
                    ParentDataSource = parentDataSource,
                    ParentFieldName = parentFieldName,
                    RelatedFieldName = relatedFieldName,
                    JoinMode = joinMode,
                    FetchMode = fetch
                };

                TableInfo table = new TableInfo(targetTable, ds)
                {
                    ParentDataSource = sourceTable
                };

                // The callback hears about the table before its selector exists, so the outside
                // result set includes it first.
                Callback.OnJoinMainTable(table);

                // The new selector is parented to the selector passed in, and the new table is
                // added to sourceTable's children.
                existingSelector = AddNewDataSourceFieldSelector(selector, sourceTable, table);
            }

            // Runs for both new and existing joins, so the user always lands on the joined table's
            // page.
            PushPage(existingSelector);
        }

        /// <summary>
        /// The callback is told only about the top table of the subtree. The local selector tree is
        /// then pruned depth-first, using a stack to collect the selector and all its descendants.
        /// </summary>
        void IDataSourceFieldSelectorCallback.DeleteTable(DataSourceFieldSelectorViewModel selector)
        {
            Callback.OnDeleteTable(selector.Table);
            //recursively find all selectors to delete
            Stack<DataSourceFieldSelectorViewModel> selectors = new Stack<DataSourceFieldSelectorViewModel>();
            selectors.Push(selector);
            var itemsToRemove = new List<DataSourceFieldSelectorViewModel>();
            // Pop order for B with children C then D is B, D, C, since D was pushed last; every
            // collected selector is removed regardless of order.
            while (selectors.Any())
            {
                DataSourceFieldSelectorViewModel current = selectors.Pop();
                itemsToRemove.Add(current);
                foreach (var child in current.ChildSelectors)
                {
                    selectors.Push(child);
                }
            }

            foreach (DataSourceFieldSelectorViewModel child in itemsToRemove)
            {
                DataSourceFieldSelectorViewModel parent = child.Parent;
                // The root selector has no parent, so only the flat list is updated for it.
                parent?.ChildSelectors.Remove(child);
                DataSourceFieldSelectors.Remove(child);
            }

            //If the current active selector has been deleted, reset our view..
            if (!DataSourceFieldSelectors.Contains(ActiveDataSourceFieldSelector))
            {
                var rootSelector = DataSourceFieldSelectors.FirstOrDefault();
                if (rootSelector != null)
                {
                    NavigateSelector(rootSelector);
                }
            }
        }

        /// <summary>
        /// Links the new table into both the data model, through sourceTable's ChildDataSources,
        /// and the selector tree, through Parent and ChildSelectors. The selector is appended to
        /// the flat list so the root keeps index 0.
        /// </summary>
        private DataSourceFieldSelectorViewModel AddNewDataSourceFieldSelector(DataSourceFieldSelectorViewModel parent, TableInfo sourceTable, TableInfo newTable)
        {
            sourceTable.ChildDataSources.Add(newTable);
            var existingSelector = new DataSourceFieldSelectorViewModel(newTable, this);
            DataSourceFieldSelectors.Add(existingSelector);
            existingSelector.Parent = parent;
            parent.ChildSelectors.Add(existingSelector);
            return existingSelector;
        }

        /// <summary>
        /// The key includes the source field's key, so the same main entity joined through two
        /// different fields gets two separate data sources and pages. A repeat join through the
        /// same field reuses the existing page.
        /// </summary>
        void IDataSourceFieldSelectorCallback.JoinMainTable(DataSourceFieldSelectorViewModel selector, TableInfo sourceTable, FieldInfo fieldInfo, Entity mainEntity)
        {
            string targetName = mainEntity.GetName();
            var targetDsType = mainEntity.DsType;
            string targetLabel = mainEntity.GetLabel();

            string mainDsKey = Constants.CreateChildDataSourceKey(Constants.CreateFieldKey(sourceTable.Key, fieldInfo.Name), mainEntity.DsType, targetName);
            var existingSelector = DataSourceFieldSelectors.FirstOrDefault(ds => ds.Table.Key.Equals(mainDsKey));
            if (existingSelector == null)
            {
                // The related field name comes from the entity's "RelatedField" attribute, and the
                // parent side of the join is the chosen field.
                NewDataSource ds = (sourceTable.Info).CreateMainTableChild(targetName, targetLabel, targetDsType, fieldInfo.Name, mainEntity.Attributes["RelatedField"]);
                TableInfo table = new TableInfo(mainEntity, ds)
                {
                    ParentDataSource = sourceTable
                };
                Callback.OnJoinMainTable(table);
                existingSelector = AddNewDataSourceFieldSelector(selector, sourceTable, table);
            }

            PushPage(existingSelector);
        }

        /// <summary>
        /// An unknown key gives a null selector, which clears the page trail and leaves nothing
        /// active.
        /// </summary>
        public void NavigateTo(string dskey)
        {
            var existingSelector = DataSourceFieldSelectors.FirstOrDefault(ds => ds.Table.Key.Equals(dskey));
            PushPage(existingSelector);
        }

        private void PushPage(DataSourceFieldSelectorViewModel tableSelector)
        {
            NavigateSelector(tableSelector);
        }

        /// <summary>
        /// Checks the service's general manual-join flag.
        /// </summary>
        public static bool CanManualJoinForQuery(IAtlasController atlas, ServerQueryVM serverQueryMv)
        {
            return CanServiceManualJoinForQuery(atlas, serverQueryMv, service => service.CanManualJoin);
        }

        /// <summary>
        /// Same checks but reads the service's upload-specific manual-join flag.
        /// </summary>
        public static bool CanManualJoinUpload(IAtlasController atlas, ServerQueryVM serverQueryMv)
        {
            return CanServiceManualJoinForQuery(atlas, serverQueryMv, service => service.CanUploadManualJoin);
        }

        /// <summary>
        /// Returns false when the primary data source is inline data, when the connection name is
        /// empty, or when no service is found for it. Any exception, including one from a null
        /// query, is logged and also yields false, so callers just see the join option as
        /// unavailable.
        /// </summary>
        private static bool CanServiceManualJoinForQuery(IAtlasController atlas, ServerQueryVM serverQueryMv, Predicate<ServiceViewModel> canServiceManualJoin)
        {
            try
            {
                //Children of inline data sources do not work.
                if (serverQueryMv.PrimaryDataSource?.DsType == DataSourceType.InlineData) return false;

                if (!string.IsNullOrEmpty(serverQueryMv.ConnectionName))
                {
                    var service = atlas.GetService(serverQueryMv.ConnectionName);
                    if (service != null)
                    {
                        return canServiceManualJoin(service);
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Unexpected error when checking service for manual join support", ex);
                return false;
            }

        }
    }
}
