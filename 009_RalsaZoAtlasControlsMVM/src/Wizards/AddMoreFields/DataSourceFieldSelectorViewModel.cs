/*
 * Builds the view model behind one data source table in the add-fields wizard step. The
 * constructor turns the entity's fields into FieldNode rows. It flags the rows in the entity's
 * "AutoReport" group and marks rows already in the table's field list as selected. A background
 * task then asks the controller for each field's main table. Every add or remove, single or bulk,
 * goes through OnSelectField, which keeps each node's IsSelected flag, TableInfo.Fields and the
 * wizard callback in step. Join, navigate and delete requests are passed to the wizard callback,
 * and failures surface through Error/IsError or the controller's error message.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.AddMoreFields;
using RalsaZo.Atlas.Controls.MVM.Wizards.AddMoreFields.ManualJoin;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.AddMoreFields
{
    /// <summary>
    /// Serves as the callback for its own field nodes, for the search box focus and for the manual
    /// join panel, so those pieces report back here rather than to the wizard.
    /// </summary>
    public class DataSourceFieldSelectorViewModel : ViewModelBase, IFocusSearchBoxCallback, IFieldNodeCallback, IManualJoinCallback
    {
        /// <summary>
        /// Bound to the selected tab; ActivateRelationsTab switches it to index 1.
        /// </summary>
        private int _activeTabIndex;

        public int ActiveTabIndex
        {
            get { return _activeTabIndex; }
            set { Set(() => ActiveTabIndex, ref _activeTabIndex, value); }
        }

        /// <summary>
        /// Filled only by SearchFields and cleared at the start of each search;
        /// AddSearchFieldsCommand adds exactly these rows.
        /// </summary>
        public ObservableCollection<FieldNode> SearchFieldResults { get; } = new ObservableCollection<FieldNode>();
        private bool _isShowAllFields = true;

        /// <summary>
        /// The table may be null, in which case nothing is listed. The callback may be null only
        /// when the table has no entity, because the field loop reads Callback.IsNumericOnly.
        /// </summary>
        public DataSourceFieldSelectorViewModel(TableInfo table, IDataSourceFieldSelectorCallback callback)
        {
            ChildSelectors = new ObservableCollection<DataSourceFieldSelectorViewModel>();

            Table = table;
            Callback = callback;
            AllFields = new List<FieldNode>();
            AutoReportFields = new List<FieldNode>();
            if (Table != null)
            {
                var entity = Table.Entity;

                if (entity != null)
                {
                    // Falls back to the entity name when the label is null or empty.
                    Title = entity.GetLabel();
                    if (string.IsNullOrEmpty(Title))
                    {
                        Title = entity.GetName();
                    }

                    foreach (var relation in entity.Relations)
                    {
                        var relationName = relation.GetRelationName();
                        var relationTableName = relation.GetRelationTableName();
                        if (relation.FieldRelationships is null == false)
                        {
                            // Each relationship becomes one "PkField = value" line, taking FkField
                            // when it is set and the fixed Value otherwise; PkField "AccountNum"
                            // with an empty FkField and Value "1" gives "AccountNum = 1".
                            var joins = string.Join(Environment.NewLine,
                                relation.FieldRelationships.Select(rel =>
                                {
                                    var pkField = rel.PkField;
                                    var pkValue = !string.IsNullOrEmpty(rel.FkField) ? rel.FkField : rel.Value;

                                    return $"{pkField} = {pkValue}";
                                }));
                        }
                    }
                }
                else
                {
                    // With no entity, the title comes from the data source's display label and the
                    // error names the table and connection; no field rows are created.
                    Title = Table.Info.DisplayLabel;
                    Error = Table.Info.Name + " not found in " + Connection;
                    IsError = true;
                }


                if (entity != null)
                {
                    foreach (var entityField in entity.Fields.Values)
                    {
                        // In numeric-only mode, fields of non-numeric type are skipped entirely,
                        // so they also cannot be marked as auto-report or selected below.
                        if (!Callback.IsNumericOnly || entityField.GetFieldType().IsNumeric())
                        {
                            var fieldInfo = new FieldInfo(Table, entityField);

                            var node = new FieldNode(fieldInfo, this);
                            // Stays busy until the background task has looked up the field's main
                            // table.
                            node.IsBusy = true;
                            AllFields.Add(node);
                        }
                    }
                }

                // Keyed by field name; ToDictionary throws if two listed fields share a name.
                var fieldsDict = AllFields.ToDictionary(node => node.FieldInfo.Name);

                if (entity != null)
                {
                    foreach (var pkField in entity.GroupFieldsDefault("AutoReport"))
                    {
                        // AutoReport group fields with no matching row, such as ones dropped by
                        // the numeric filter, are ignored.
                        fieldsDict.TryGetValue(pkField.GetName(), out var node);
                        if (!(node is null))
                        {
                            node.IsAutoReport = true;
                            AutoReportFields.Add(node);
                        }
                    }
                }

                foreach (var field in table.Fields)
                {
                    fieldsDict.TryGetValue(field.Name, out var node);
                    if (!(node is null))
                    {
                        node.IsSelected = true;
                        // Swaps in the table's own FieldInfo instance. FieldInfo does not override
                        // Equals, so the later Table.Fields.Remove in OnSelectField finds this
                        // exact object by reference.
                        node.FieldInfo = field;
                    }
                }

                if (Callback != null)
                {
                    // The lookups run off the UI thread, one per field in list order. An exception
                    // ends the loop, leaving the remaining rows busy and without a main table, and
                    // puts the message into Error.
                    Task.Factory.StartNew(() =>
                    {
                        var connection = Callback.Connection;
                        var tableName = Table.Info.Name;
                        try
                        {
                            foreach (var field in AllFields)
                            {
                                var mainTable = Atlas.MainTable(connection, tableName, field.FieldInfo.Name);

                                field.MainTable = mainTable;
                                field.IsBusy = false;
                            }
                        }
                        catch(Exception exception)
                        {
                            IsError = true;
                            Error = exception.Message;
                        }
                        
                    }, CancellationToken.None, TaskCreationOptions.AttachedToParent, TaskScheduler.Default);
                }


            }
        }

        private bool _isError;
        public bool IsError
        {
            get { return _isError; }
            set { Set(() => IsError, ref _isError, value); }
        }

        private string _error;
        public string Error
        {
            get { return _error; }
            set { Set(() => Error, ref _error, value); }
        }

        public TableInfo Table { get; set; }

        private string _title;
        public string Title
        {
            get { return _title; }
            set { Set(() => Title, ref _title, value); }
        }

        public IDataSourceFieldSelectorCallback Callback { get; set; }
        public List<FieldNode> AutoReportFields { get; set; }
        public List<FieldNode> AllFields { get; set; }

        /// <summary>
        /// Design-time instance built from fixed sample data with no callback.
        /// </summary>
        public static DataSourceFieldSelectorViewModel Sample => CreateSample("CustTrans", "Customer Transactions");

        private string _filterFieldsText;
        public string FilterFieldsText
        {
            get { return _filterFieldsText; }
            set { Set(() => FilterFieldsText, ref _filterFieldsText, value); }
        }

        private void SearchFields(string searchText)
        {
            SearchFieldResults.Clear();
            // Matching ignores case by upper-casing both sides; null or empty text leaves the
            // results empty. For example, "cur" becomes "CUR" and matches Name "CurrencyCode".
            var text = (searchText ?? "").ToUpper();
            if (!string.IsNullOrEmpty(text))
            {
                var fieldsByName = from f in AllFields
                                   where f.FieldInfo.Name.ToUpper().Contains(text)
                                   || f.FieldInfo.Label.ToUpper().Contains(text)
                                   select f;

                SearchFieldResults.AddRange(fieldsByName);
            }
        }

        private CommonViewState _fieldsViewState;
        public CommonViewState FieldsViewState
        {
            get { return _fieldsViewState; }
            set { Set(() => FieldsViewState, ref _fieldsViewState, value); }
        }

        private ManualJoinViewModel _manualJoin;
        public ManualJoinViewModel ManualJoin
        {
            get { return _manualJoin; }
            // Assigned without raising a change notification.
            set { _manualJoin = value; }
        }


        /// <summary>
        /// Needs a callback, since it reads Callback.Atlas directly; Connection instead returns
        /// null when there is none.
        /// </summary>
        public IAtlasController Atlas => Callback.Atlas;

        public string Connection => Callback?.Connection;

        public Action FocusSearchBoxCallback { get; set; }

        /// <summary>
        /// The sample table has no entity, so the constructor lists nothing and the five fields are
        /// added by hand. The first three are auto-report and get an empty main table, rows 0, 2
        /// and 4 are selected, and row 1 is marked in use. Any failure is rethrown carrying the
        /// full exception text as its message.
        /// </summary>
        public static DataSourceFieldSelectorViewModel CreateSample(string tableName, string label)
        {
            try
            {
                var ds = NewDataSource.CreateSample(tableName, label);
                var table = new TableInfo(null, ds);

                for(var i=0; i<10; i++)
                {
                    var childDs = NewDataSource.CreateSample("Child" + i, "Child " + i);
                    var childTable = new TableInfo(null, childDs);
                    table.ChildDataSources.Add(childTable);
                }

                var vm = new DataSourceFieldSelectorViewModel(table, null);

                var fields = from field in new string[][]
                {
                    new[] { "AccountNum", "Customer account" },
                    new[] { "CurrencyCode", "Currency" },
                    new[] { "TransType", "Transaction Type" },
                    new[] { "TransDate", "Date" },
                    new[] { "AmountMST", "Amount" },
                }
                select new FieldNode(new FieldInfo(table, null) { Name = field[0], Label = field[1] }, vm);


                vm.AllFields.AddRange(fields);
                foreach (var fldt in vm.AllFields.Take(3))
                {
                    fldt.IsAutoReport = true;
                    vm.AutoReportFields.Add(fldt);
                }
                for (int i = 0; i < vm.AllFields.Count; i += 2)
                {
                    vm.AllFields[i].IsSelected = true;
                }

                foreach (var fldt in vm.AllFields.Take(3))
                {
                    fldt.MainTable = new RalsaZo.Atlas.Common.Metadata.Entity();
                }
                vm.AllFields[1].FieldInfo.IsInUse = true;

                return vm;
            }
            catch (Exception exception)
            {
                throw new Exception(exception.ToString());
            }
        }

        /// <summary>
        /// Toggles one field in three steps: the node flag, then the table's field list, then the
        /// wizard callback. A failure is shown rather than rethrown, so the bulk commands go on to
        /// the next field. Steps already done before the failure stay in place.
        /// </summary>
        public void OnSelectField(FieldNode fieldNode)
        {
            try
            {
                if (fieldNode.IsSelected)
                {
                    fieldNode.IsSelected = false;
                    Table.Fields.Remove(fieldNode.FieldInfo);
                    Callback.OnFieldRemoved(fieldNode.FieldInfo, Table);
                }
                else
                {
                    fieldNode.IsSelected = true;
                    Table.Fields.Add(fieldNode.FieldInfo);
                    Callback.OnFieldAdded(fieldNode.FieldInfo, Table);
                }
            }
            catch(Exception exception)
            {
                Callback.Atlas.ShowErrorMessage("Failed to select/deselect field", exception);
            }
        }

        void IFieldNodeCallback.OnJoinMainTable(FieldNode fieldNode)
        {
            // Passes on the main table that the background lookup found; JoinMainTableCommand only
            // allows this once HasMainTable is true.
            Callback.JoinMainTable(this, Table, fieldNode.FieldInfo, fieldNode.MainTable);
        }
        /// <summary>
        /// A new command object is created on every read of the property.
        /// </summary>
        public RelayCommand<TableInfo> NavigateCommand => new RelayCommand<TableInfo>((table) =>
        {
            try 
            {
                Callback.NavigateTable(table);
            }
            catch (Exception exception)
            {
                Atlas.ShowErrorMessage("Failed to navigate to table", exception);
            }
        });
        void IManualJoinCallback.JoinTable(TableInfo sourceTable, string sourceField, RalsaZo.Atlas.Common.Metadata.Entity targetTable, string targetField, DataSourceJoinMode joinMode, DataSourceFetchMode fetch)
        {
            // Leaves the manual join page before asking the wizard to add the join.
            Callback.RootNavigation.GoBack();

            Callback.JoinTable(this, sourceTable, sourceField, targetTable, targetField, joinMode, fetch);
        }

        /// <summary>
        /// Null for the root selector; DeleteTableCommand is enabled only when a parent is set.
        /// </summary>
        public DataSourceFieldSelectorViewModel Parent { get; set; }
        public ObservableCollection<DataSourceFieldSelectorViewModel> ChildSelectors { get; set; }

        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set { Set(() => IsActive, ref _isActive, value); }
        }

        public bool IsShowAllFields
        {
            get { return _isShowAllFields; }
            set { Set(() => IsShowAllFields, ref _isShowAllFields, value); }
        }


        #region Commands

        /// <summary>
        /// Switches the view to search results and runs the filter on the current text.
        /// </summary>
        public RelayCommand BeginSearchCommand => new RelayCommand(() => 
        {
            FieldsViewState = CommonViewState.Search;
            SearchFields(FilterFieldsText);
        });

        /// <summary>
        /// Clears the text and refocuses the box, but leaves SearchFieldResults as they are; the
        /// next search clears them.
        /// </summary>
        public RelayCommand CancelSearchCommand => new RelayCommand(() =>
        {
            FieldsViewState =  CommonViewState.Normal;
            FilterFieldsText = string.Empty;
            FocusSearchBoxCallback?.Invoke();
        });

        #endregion Commands

        public void ActivateRelationsTab()
        {
            ActiveTabIndex = 1;
        }

        /// <summary>
        /// Walks AllFields rather than Table.Fields, so OnSelectField can remove from the table
        /// list during the loop. Table fields that have no row here are left alone.
        /// </summary>
        public RelayCommand RemoveAllFieldsCommand => new RelayCommand(() =>
        {
            try
            {
                foreach (var field in AllFields)
                {
                    if (field.IsSelected)
                    {
                        OnSelectField(field);
                    }
                }
            }
            catch(Exception exception)
            {
                Atlas.ShowErrorMessage("Unexpected error when removing all fields", exception);
            }
        });
        
        public RelayCommand AddAllFieldsCommand => new RelayCommand(() =>
        {
            // Selects every listed row, honouring the numeric-only filter applied when the rows
            // were built.
            AddFields(AllFields);
        });

        public RelayCommand AddSearchFieldsCommand => new RelayCommand(() =>
        {
            AddFields(SearchFieldResults);
        });
        
        /// <summary>
        /// Only unselected rows are toggled, so fields that are already selected are never added
        /// twice to Table.Fields.
        /// </summary>
        private void AddFields(IList<FieldNode> fields)
        {
            try
            {
                foreach (var field in fields)
                {
                    if (!field.IsSelected)
                    {
                        OnSelectField(field);
                    }
                }
            }
            catch (Exception exception)
            {
                Atlas.ShowErrorMessage("Unexpected error when adding fields", exception);
            }
        }
        public RelayCommand DeleteTableCommand => new RelayCommand(
            () =>
            {
                try
                {
                    // The wizard callback removes this selector; the root cannot be deleted
                    // because the command is disabled without a parent.
                    Callback.DeleteTable(this);
                }
                catch (Exception exception)
                {
                    Atlas.ShowErrorMessage("Failed to delete table", exception);
                }
            },
            () => Parent is object);
    } 

    public partial class FieldNode : ViewModelBase
    {
        private bool _isBusy;
        public bool IsBusy { get => _isBusy; set => Set(() => IsBusy, ref _isBusy, value); }

        /// <summary>
        /// May be replaced by the table's own instance when the field was already selected.
        /// </summary>
        public FieldInfo FieldInfo { get; set; }

        /// <summary>
        /// Raises no change notification, so it must be set before the row is displayed.
        /// </summary>
        public bool IsAutoReport { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(() => IsSelected, ref _isSelected, value); }
        }

        /// <summary>
        /// Set from the background lookup; HasMainTable is raised too so bindings on it update
        /// together with the value.
        /// </summary>
        private RalsaZo.Atlas.Common.Metadata.Entity _mainTable;
        public RalsaZo.Atlas.Common.Metadata.Entity MainTable
        {
            get { return _mainTable; }
            set 
            {
                Set(() => MainTable, ref _mainTable, value);
                RaisePropertyChanged(() => HasMainTable);
            }
        }

        public bool HasMainTable => MainTable is object;

        /// <summary>
        /// OnSelectField already sets IsSelected; the extra notification refreshes bindings even
        /// when the toggle failed partway.
        /// </summary>
        public RelayCommand SelectCommand => new RelayCommand(() =>
        {
            Callback.OnSelectField(this);
            RaisePropertyChanged(() => IsSelected);
        });

        public IFieldNodeCallback Callback { get; set; }

        public FieldNode(FieldInfo fieldInfo, IFieldNodeCallback callback)
        {
            FieldInfo = fieldInfo;
            Callback = callback;
        }

        /// <summary>
        /// Enabled only once a main table is known; failures are shown through the callback's
        /// controller.
        /// </summary>
        public RelayCommand JoinMainTableCommand => new RelayCommand(() => 
        {
            try
            {
                Callback.OnJoinMainTable(this);
            }
            catch(Exception exception)
            {
                Callback.Atlas.ShowErrorMessage("Failed to join by main table", exception);
            }
        }, 
        () => HasMainTable);
    }
    /// <summary>
    /// Pairs an entity's metadata with its wizard data source. Fields holds the selected fields
    /// that OnSelectField adds and removes, and the child list links joined tables.
    /// </summary>
    public class TableInfo
    {
        public RalsaZo.Atlas.Common.Metadata.Entity Entity { get; }

        /// <summary>
        /// Reads from Info, so Info must be set.
        /// </summary>
        public string Key => Info.Key;

        public List<FieldInfo> Fields { get; }

        public TableInfo ParentDataSource { get; set; }

        public List<TableInfo> ChildDataSources { get; }

        public TableInfo(RalsaZo.Atlas.Common.Metadata.Entity entity, NewDataSource dataSource)
        {
            Entity = entity;
            Info = dataSource;
            ChildDataSources = new List<TableInfo>();
            Fields = new List<FieldInfo>();
        }

        public bool IsMissing { get; set; }

        public NewDataSource Info { get; set; }
    }

    /// <summary>
    /// Describes one field of a TableInfo. Name, label and type are taken from the entity field
    /// when there is one.
    /// </summary>
    public class FieldInfo
    {
        public TableInfo Table { get; set; }

        public RalsaZo.Atlas.Common.Metadata.EntityField EntityField{ get; set; }

        public string Name { get; set; }

        public string Type { get; }

        public string Label { get; set; }

        public bool IsInUse { get; set; }

        /// <summary>
        /// True only when the "UniqueField" attribute is present and its text equals "True"
        /// exactly; reading it requires a non-null EntityField.
        /// </summary>
        public bool IsUniqueField =>
            EntityField.Attributes.ContainsKey("UniqueField")
            && EntityField.Attributes["UniqueField"].Equals(bool.TrueString);

        /// <summary>
        /// Unique fields get a key icon unless the owning entity is a Group data source.
        /// </summary>
        public bool DisplayKeyIcon => IsUniqueField && Table.Entity.DsType != DataSourceType.Group;

        public FieldInfo(TableInfo table, RalsaZo.Atlas.Common.Metadata.EntityField entityField)
        {
            Table = table;
            EntityField = entityField;
            // True only for a non-null entity field. Otherwise Name and Label are left for the
            // caller to set, as CreateSample does, and Type stays null because it has no setter.
            if (EntityField is RalsaZo.Atlas.Common.Metadata.EntityField == true)
            {
                Name = entityField.GetName();
                Label = entityField.GetLabel();
                Type = entityField.GetFieldType();
            }
            
        }

        public override string ToString()
        {
            // Produces the field name followed by the table key in parentheses, for example
            // "AccountNum (key)".
            return $"{Name} ({Table.Key})";
        }

    }
}
