/*
 * View models for a query wizard. NewDataSource forms a tree through ParentDataSource and
 * ChildDataSources, owns its FieldVM and NewFilter lists, and builds its Key from the parent's
 * key, so keys change when an ancestor changes. Duplicate deep-copies a tree through a shared
 * DuplicateLookup, copying each parent before its children. BuildModel converts to the stored
 * DataSource only when every parent has already been built and entered in the lookup dictionary.
 * FieldVM picks labels and allowed aggregations from its type string, and NewFilter turns its
 * criteria into a FieldString, treating text that starts with "=" as a reference.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.Metadata;
using System.Collections.Generic;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;
using RalsaZo.Atlas.Controls.MVM.Common;
using DataSource = RalsaZo.Atlas.Common.PCL.Query.DataSource;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    /// <summary>
    /// One node of the data source tree. Its Fields and Filters always belong to this node, and
    /// child nodes hang off ChildDataSources.
    /// </summary>
    public class NewDataSource : ViewModelBase
    {
        private string _label;

        private readonly ObservableCollection2<FieldVM> _fields = new ObservableCollection2<FieldVM>();
        public ObservableCollection2<FieldVM> Fields => _fields;


        /// <summary>
        /// The only writable list behind Filters. Filters is a read-only wrapper over this same
        /// collection, so additions here show up there at once.
        /// </summary>
        internal readonly ObservableCollection2<NewFilter> InternalFilters = new ObservableCollection2<NewFilter>();

        public NewDataSource()
        {
            ChildDataSources = new List<NewDataSource>();
            Filters = new ReadOnlyObservableCollection<NewFilter>(InternalFilters);
        }

        public string Name { get; set; }
        public string Label
        {
            get { return _label; }
            set
            {
                // DisplayLabel is derived from Label, so bindings on it are told to refresh as
                // well.
                this.Set(() => this.Label, ref _label, value);
                this.RaisePropertyChanged(() => this.DisplayLabel);
            }
        }

        public string SystemLabel { get; set; }
        /// <summary>
        /// Falls back from Label to SystemLabel to the bracketed name. For example, Name
        /// "CustTable" with both labels empty gives "(CustTable)".
        /// </summary>
        public string DisplayLabel
        {
            get
            {
                if (!string.IsNullOrEmpty(Label))
                    return Label;
                if (!string.IsNullOrEmpty(SystemLabel))
                    return SystemLabel;
                return string.Format("({0})", Name);
            }
        }

        public DataSourceType DsType { get; set; }

        // Relation Join
        public bool IsRelationJoin => !string.IsNullOrEmpty(ParentFieldName) && string.IsNullOrEmpty(RelatedFieldName);
        /// <summary>
        /// Null for root sources. When set, it is part of Key and decides which join BuildModel
        /// creates.
        /// </summary>
        public NewDataSource ParentDataSource { get; set; }
        public string ParentFieldName { get; set; }
        public string RelatedFieldName { get; set; }
        public DataSourceJoinMode JoinMode { get; set; }
        public DataSourceFetchMode FetchMode { get; set; }
        /// <summary>
        /// Empty for a root. A relation join shows just the parent field, and a field join shows
        /// both sides, for example "AccountNum = CustAccount".
        /// </summary>
        public string RelationToolTip
        {
            get
            {
                var tooltip = string.Empty;
                if (ParentDataSource != null)
                {
                    if (IsRelationJoin)
                        tooltip = ParentFieldName;
                    else
                    {
                        tooltip = string.Format("{0} = {1}", ParentFieldName, RelatedFieldName);
                    }
                }
                return tooltip;
            }
        }
        /// <summary>
        /// Computed on every read by walking up the parents. A child key combines the parent's
        /// field key (parent key plus ParentFieldName) with its own type and name, so renaming an
        /// ancestor changes every descendant key.
        /// </summary>
        public string Key
        {
            get
            {
                if (ParentDataSource != null)
                    return Constants.CreateChildDataSourceKey(Constants.CreateFieldKey(ParentDataSource.Key, ParentFieldName), DsType, Name);
                return Constants.CreateDataSourceKey(DsType, Name);
            }

        }


        #region Child DataSources

        public List<NewDataSource> ChildDataSources { get; }

        #endregion Child DataSources

        public ReadOnlyObservableCollection<NewFilter> Filters { get; }

        public ServerQueryVM ServerQueryVm { get; set; }

        public bool IsMissing { get; set; }
        public string RefersTo { get; set; }



        public static NewDataSource CreateSample(string name, string label)
        {
            return new NewDataSource() { Name = name, Label = label, SystemLabel = label };
        }

        /// <summary>
        /// Repeated calls with the same lookup return the copy made earlier, so a shared source is
        /// copied once. The copy's ServerQueryVm and RefersTo stay unset.
        /// </summary>
        public NewDataSource Duplicate(DuplicateLookup lookup)
        {
            if (lookup.DsLookup.ContainsKey(this))
            {
                return lookup.DsLookup[this];
            }
            var dsNew = new NewDataSource();
            dsNew.Name = Name;
            dsNew.Label = Label;
            dsNew.SystemLabel = SystemLabel;
            dsNew.DsType = DsType;
            if (ParentDataSource != null)
            {
                // The parent must already be in DsLookup, or the indexer throws. Starting from a
                // root meets this, because children are copied only after their parent is
                // registered.
                dsNew.ParentDataSource = lookup.DsLookup[ParentDataSource];
            }
            dsNew.ParentFieldName = ParentFieldName;
            dsNew.RelatedFieldName = RelatedFieldName;
            dsNew.JoinMode = JoinMode;
            dsNew.FetchMode = FetchMode;
            dsNew.IsMissing = IsMissing;
            // Registered before the fields, filters and children are copied, so that recursive
            // child copies can find this copy as their parent.
            lookup.DsLookup.Add(this, dsNew);

            foreach (var field in Fields)
            {
                var fieldNew = field.Duplicate(dsNew);
                dsNew.Fields.Add(fieldNew);
                // Records old field to new field so that NewRelation.Duplicate can point the
                // copied joins at the copied fields.
                lookup.FieldsLookup.Add(field, fieldNew);
            }

            foreach (var filter in Filters)
            {
                var filterNew = filter.Duplicate(dsNew);
                dsNew.AddFilter(filterNew);
            }

            foreach (var child in ChildDataSources)
            {
                var dsChild = child.Duplicate(lookup);
                dsNew.ChildDataSources.Add(dsChild);
            }

            return dsNew;
        }

        /// <summary>
        /// Adds the filter directly, without telling ServerQueryVm.
        /// </summary>
        public void AddFilter(NewFilter filter)
        {
            InternalFilters.Add(filter);
        }

        /// <summary>
        /// Removal goes through ServerQueryVm, so it throws if ServerQueryVm is null.
        /// </summary>
        public void RemoveFilter(NewFilter filter)
        {
            ServerQueryVm.RemoveFilter(this, filter);
        }

        public NewFilter GetFilter(string filterName)
        {
            // Case-insensitive invariant match. Returns the first match, or null when no filter
            // has that name.
            return Filters.FirstOrDefault(item => item.Name.Equals(filterName, StringComparison.InvariantCultureIgnoreCase));
        }

        public FieldVM GetField(string filterName)
        {
            // Despite the parameter name, matches field names, case-insensitively. Returns null
            // when none match.
            return Fields.FirstOrDefault(item => item.Name.Equals(filterName, StringComparison.InvariantCultureIgnoreCase));
        }

        public NewDataSource CreateRelationChild(string dsName, string dsLabel, DataSourceType dsType, string relationName)
        {
            // Only ParentFieldName is set, so IsRelationJoin is true. The child is not added to
            // this node's ChildDataSources.
            return new NewDataSource() { Name = dsName, Label = dsLabel, SystemLabel = dsLabel, DsType = dsType, ParentDataSource = this, ParentFieldName = relationName };
        }

        public NewDataSource CreateMainTableChild(string dsName, string dsLabel, DataSourceType dsType, string parentFieldName, string relatedFieldName)
        {
            // Setting both field names makes this a field join, and BuildModel will use
            // CreateByFieldJoin. As with CreateRelationChild, the caller must add it to
            // ChildDataSources.
            return new NewDataSource() { Name = dsName, Label = dsLabel, SystemLabel = dsLabel, DsType = dsType, ParentDataSource = this, ParentFieldName = parentFieldName, RelatedFieldName = relatedFieldName };
        }

        #region Load Save

        public static NewDataSource BuildFromModel(DataSource dataSource)
        {
            // The model's label fills both Label and SystemLabel. The parent link, fields, filters
            // and children are not restored here.
            return new NewDataSource() { Name = dataSource.Name, Label = dataSource.Label, SystemLabel = dataSource.Label, DsType = dataSource.DataSourceType, JoinMode = dataSource.JoinMode, FetchMode = dataSource.FetchMode };
        }

        /// <summary>
        /// The parent's model must already be in the dictionary, and this method does not add its
        /// own result. Callers must therefore build top-down and register each result before
        /// building its children.
        /// </summary>
        public DataSource BuildModel(Dictionary<NewDataSource, DataSource> dataSourceLookupByViewModel)
        {
            DataSource dsOut;
            if (ParentDataSource == null)
            {
                dsOut = DataSource.Create(DsType, Name, Label, -1);
            }
            else
            {
                DataSource parentDs = dataSourceLookupByViewModel[ParentDataSource];
                // A non-empty RelatedFieldName means a field join, otherwise a relation join,
                // matching the test used by IsRelationJoin.
                if (!string.IsNullOrEmpty(RelatedFieldName))
                {
                    dsOut = DataSource.CreateByFieldJoin(DsType, Name, ParentFieldName, parentDs, RelatedFieldName);
                }
                else
                {
                    dsOut = DataSource.CreateByRelationJoin(DsType, Name, ParentFieldName, parentDs);
                }
                // The child model is entered into the parent model under its own key, which links
                // the stored tree.
                parentDs.ChildDataSources.Add(dsOut.Key, dsOut);
            }

            // RefersTo is copied only into the model. BuildFromModel does not read it back.
            dsOut.RefersTo = RefersTo;
            dsOut.Label = Label;

            dsOut.JoinMode = JoinMode;
            dsOut.FetchMode = FetchMode;
            return dsOut;
        }
 
        #endregion Load Save

        public void LoadDefaultFromEntity(Entity entity)
        {
            if (entity != null)
            {
                // A null entity leaves SystemLabel unchanged.
                SystemLabel = entity.GetLabel();
            }
        }
    }

    /// <summary>
    /// One output column of a data source. Id is new for every instance, so duplicates get new Ids.
    /// </summary>
    public class FieldVM : ViewModelBase, IOutputField
    {
        public Guid Id { get; } = Guid.NewGuid();
        public Guid MasterQueryId { get; set; } = Guid.Empty;
        private string _defaultLabel;
        private string _customLabel;
        private string _CustomDisplayLabel;
        private DataFieldProperties _dataProperties;
        private bool _isMissingLink;
        private bool _isInUse;

        /// <summary>
        /// When entityField is null, Name, SystemLabel and Type stay unset, and callers such as the
        /// samples and Duplicate fill them through initializers.
        /// </summary>
        public FieldVM(NewDataSource dataSource, EntityField entityField)
        {
            this.StyleProperties = new StyleFieldProperties();
            this.DataSource = dataSource;
            DataProperties = new DataFieldProperties();
            if (entityField != null)
            {
                this.Name = entityField.GetName();
                this.SystemLabel = entityField.GetLabel();
                this.Type = entityField.GetFieldType();
                // Unique only when the attribute exists and equals the text of true.ToString(),
                // "True".
                IsUniqueField = entityField.Attributes.ContainsKey("UniqueField") && entityField.Attributes["UniqueField"].Equals(true.ToString());
            }
        }

        public NewDataSource DataSource { get; set; }
        public Guid ServerQueryVmId { get; set; }
        public Guid ServerQueryId { get; set; }
        public Guid MasterQueryVmId { get; set; }
        public int MasterQueryIndex { get; set; }

        public string Name { get; set; }

        public string SystemLabel
        {
            get
            {
                // Never returns null. Setting this does not raise a change for DisplayLabel.
                return _defaultLabel ?? string.Empty;
            }
            set
            {
                _defaultLabel = value;
            }
        }

        public string DisplayLabel
        {
            get
            {
                // Priority is CustomDisplayLabel, then SystemLabel, then Name. CustomLabel plays
                // no part here.
                if (!string.IsNullOrEmpty(CustomDisplayLabel))
                    return CustomDisplayLabel;
                if (!string.IsNullOrEmpty(SystemLabel))
                    return SystemLabel;
                return Name;
            }
        }

        public string CustomLabel
        {
            get { return _customLabel ?? string.Empty; }
            set
            {
                this.Set(() => this.CustomLabel, ref this._customLabel, value);
            }
        }

        public string CustomDisplayLabel
        {
            get { return _CustomDisplayLabel; }
            set
            {
                // Set returns true only on an actual change, so DisplayLabel is raised only then.
                if (this.Set(() => this.CustomDisplayLabel, ref this._CustomDisplayLabel, value))
                {
                    this.RaisePropertyChanged(() => this.DisplayLabel);
                }
            }
        }
        public bool IsUniqueField { get; set; }

        /// <summary>
        /// Reads DataSource.DsType, so it needs a non-null DataSource. Enum sources never show the
        /// key icon.
        /// </summary>
        public bool DisplayKeyIcon => IsUniqueField && DataSource.DsType != DataSourceType.Enum;

        public string Type { get; set; }

        public string Key
        {
            // Same key scheme as NewFilter.Key, so a field and a filter with the same name on the
            // same source share a key.
            get { return Constants.CreateFieldKey(DataSource.Key, Name); }
        }

        public DataFieldProperties DataProperties
        {
            get { return _dataProperties; }
            set
            {
                this.Set(() => this.DataProperties, ref this._dataProperties, value);
            }
        }

        public bool IsNumeric
        {
            get { return !string.IsNullOrEmpty(Type) && TypeUtil.IsNumeric(Type); }
        }

        public IList<AggregationTypeViewModel> SupportedAggregations
        {
            get
            {
                IList<AggregationTypeViewModel> outList = new List<AggregationTypeViewModel>();
                // Numeric types choose between the formula and non-formula lists. A missing
                // DataSource or ServerQueryVm counts as non-formula.
                if (IsNumeric)
                {
                    outList = (DataSource?.ServerQueryVm?.IsFormula) ?? false
                        ? AggregationTypeViewModel.FormulaNumericAggregations
                        : AggregationTypeViewModel.NonFormulaNumericAggregations;
                }
                else
                {
                    // Only these three type names get the non-numeric list. Any other non-numeric
                    // type, such as "Date" or "DateTime" in the samples, gets an empty list.
                    switch (Type)
                    {
                        case "Enum":
                        case "VarString":
                        case "String":
                            outList = AggregationTypeViewModel.NonNumericAggregations;
                            break;
                    }
                }

                return outList;
            }
        }

        /// <summary>
        /// Only fields in the first master query (index 0) that have at least one allowed
        /// aggregation support aggregation.
        /// </summary>
        public bool IsSupportAggregation => MasterQueryIndex.Equals(0) && SupportedAggregations.Count > 0;

        public bool IsDate
        {
            get
            {
                // Like aggregation, date handling applies only to fields of master query index 0.
                return !string.IsNullOrEmpty(Type) &&
                       TypeUtil.IsDate(Type) && MasterQueryIndex.Equals(0);
            }
        }

        public bool IsMissingLink
        {
            get { return _isMissingLink; }
            set
            {
                this.Set(() => this.IsMissingLink, ref this._isMissingLink, value);
            }
        }
        public bool IsInUse
        {
            get { return _isInUse; }
            set
            {
                this.Set(() => this.IsInUse, ref this._isInUse, value);
            }
        }

        public StyleFieldProperties StyleProperties { get; set; }

        public bool IsMissing { get; set; }

        public UploadFieldProperties UploadProperties { get; set; }

        public override string ToString()
        {
            return Name + ", " + DisplayLabel + ", " + Type;
        }

        public bool IsEqual(string dataSourceKey, string fieldName)
        {
            // Case-sensitive name match, unlike the case-insensitive lookup in
            // NewDataSource.GetField.
            return Name.Equals(fieldName) && DataSource.Key.Equals(dataSourceKey);
        }

        public bool IsEqual(FieldVM fieldVm)
        {
            // Also requires both sources to share the same ServerQueryVm instance, so equal keys
            // in different queries do not match.
            return fieldVm != null && Name.Equals(fieldVm.Name) && DataSource.Key.Equals(fieldVm.DataSource.Key) && DataSource.ServerQueryVm == fieldVm.DataSource.ServerQueryVm;
        }

        public static void CreateSamples(out NewDataSource dsReply, out List<FieldVM> outFields)
        {
            List<NewFilter> outFilters;
            CreateSamples(out dsReply, out outFields, out outFilters);
        }

        public static void CreateSamples(out NewDataSource dsReply, out List<FieldVM> outFields, out List<NewFilter> outFilters)
        {
            CreateSampleCustTrans(out dsReply, out outFields, out outFilters);
        }

        /// <summary>
        /// Each row is name, label and type. The same rows produce both the fields and the filters,
        /// so the two lists line up index by index.
        /// </summary>
        public static void CreateSampleCustTrans(out NewDataSource dsReply, out List<FieldVM> outFields, out List<NewFilter> outFilters)
        {
            var ds = NewDataSource.CreateSample("CustTrans", "Customer Transactions");
            var fieldStrings = new[] { new[] { "AccountNum", "Customer Account", "String" },
                new[] { "AmountMST", "Amount", "Real" }, new[] { "Qty", "Quantity", "Integer" },
                new[] { "RecId", "Record Id", "Int64" }, new[] { "modifiedDate","Modified Date","Date" },
                new[] { "TransDate", "Transaction Date", "DateTime" } };
            dsReply = ds;
            outFields = fieldStrings.Select(f =>
                new FieldVM(ds, null) { Name = f[0], SystemLabel = f[1], Type = f[2] })
                .ToList();

            outFilters = fieldStrings.Select(f =>
                new NewFilter(ds, null) { Name = f[0], Label = f[1], Type = f[2] })
                .ToList();
        }

        public static void CreateSampleCustTable(out NewDataSource dsReply, out List<FieldVM> outFields, out List<NewFilter> outFilters)
        {
            var ds = NewDataSource.CreateSample("CustTable", "Customers");
            var fieldStrings = new[] { new[] { "AccountNum", "Customer Account", "String" },
                new[] { "CustGroup", "Customer group", "String" }, new[] { "Name", "Name", "String" },
                new[] { "CreditLimit", "Credit Limit", "Real" } };
            dsReply = ds;
            outFields = fieldStrings.Select(f =>
                new FieldVM(ds, null) { Name = f[0], SystemLabel = f[1], Type = f[2] })
                .ToList();

            outFilters = fieldStrings.Select(f =>
                new NewFilter(ds, null) { Name = f[0], Label = f[1], Type = f[2] })
                .ToList();
        }

        public FieldVM Duplicate(NewDataSource dataSource)
        {
            // The copy gets a new Id and its own duplicated DataProperties and StyleProperties, so
            // edits do not leak back. IsUniqueField, the query Ids and indexes, UploadProperties,
            // IsInUse and IsMissingLink are left at their defaults.
            return new FieldVM(dataSource, null)
            {
                Name = Name,
                Type = Type,
                CustomDisplayLabel = CustomDisplayLabel,
                CustomLabel = CustomLabel,
                SystemLabel = SystemLabel,
                DataProperties = DataProperties.Duplicate(),
                StyleProperties = StyleProperties.Duplicate(),
                IsMissing = IsMissing
            };
        }

        public string GetComputedType()
        {
            // Needs a non-null DataProperties. The type reported may depend on the chosen
            // aggregation and date rounding, not only on Type.
            return TypeUtil.ComputeType(Type, DataProperties.Aggregation, DataProperties.DateRounding);
        }

        public List<Dataview> ContextQueries { get; set; }

    }

    /// <summary>
    /// A filter on one field of a data source. Criteria holds either a literal value or an
    /// "="-prefixed reference.
    /// </summary>
    public class NewFilter : ViewModelBase
    {
        private string _criteria;
        private bool _isPassThrough;

        private bool _isSplitByFilter;

        public NewDataSource DataSource { get; set; }

        public string Name { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }

        public string Criteria
        {
            get
            {
                // Never null, which lets BuildModel call StartsWith without checking.
                return _criteria ?? "";
            }
            set
            {
                this.Set(() => this.Criteria, ref this._criteria, value);
            }
        }

        public string CriteriaText { get; set; }
        public bool IsPassThrough
        {
            get { return _isPassThrough; }
            set
            {
                this.Set(() => this.IsPassThrough, ref this._isPassThrough, value);
            }
        }
        public bool IsMissing { get; set; }

        public bool IsSplitByFilter
        {
            get { return _isSplitByFilter; }
            set
            {
                this.Set(() => this.IsSplitByFilter, ref this._isSplitByFilter, value);
            }
        }
        public string Key
        {
            get { return Constants.CreateFieldKey(DataSource.Key, Name); }
        }

        public bool IsIncrementalFilter { get; set; }
        public NewFilter(NewDataSource dataSource, EntityField entityField)
        {
            DataSource = dataSource;
            if (entityField != null)
            {
                this.Name = entityField.GetName();
                this.Label = entityField.GetLabel();
                this.Type = entityField.GetFieldType();
            }
        }

        public bool IsEqual(string dataSourceKey, string fieldName)
        {
            return Name.Equals(fieldName) && DataSource.Key.Equals(dataSourceKey);
        }

        public bool IsEqual(NewFilter filter)
        {
            // Unlike FieldVM.IsEqual, does not compare ServerQueryVm, so matching keys in
            // different queries count as equal.
            return filter != null && Name.Equals(filter.Name) && DataSource.Key.Equals(filter.DataSource.Key);
        }

        /// <summary>
        /// IsSplitByFilter and CriteriaText are not carried to the copy.
        /// </summary>
        public NewFilter Duplicate(NewDataSource dataSource)
        {
            return new NewFilter(dataSource, null)
            {
                Name = Name,
                Label = Label,
                Type = Type,
                Criteria = Criteria,
                IsPassThrough = IsPassThrough,
                IsMissing = IsMissing
            };
        }

        public static NewFilter LoadModel(NewDataSource dataSource, FieldString filterModel, EntityField entityField)
        {
            string label = filterModel.GetLabel();
            // The initializer runs after the constructor, so the model's name and label replace
            // any values taken from entityField. The label falls back to the model's name.
            var filter = new NewFilter(dataSource, entityField) { Name = filterModel.Name, Label = string.IsNullOrEmpty(label) ? filterModel.Name : label, IsPassThrough = filterModel.IsPassThroughFilter };
            // These checks only re-fill values that are still empty after the initializer.
            if (string.IsNullOrEmpty(filter.Name))
            {
                filter.Name = filterModel.Name;
            }
            if (string.IsNullOrEmpty(filter.Label))
            {
                filter.Label = string.IsNullOrEmpty(label) ? filter.Name : label;
            }
            filter.IsSplitByFilter = filterModel.IsSplitByFilter;
            // CriteriaText keeps the raw value text, while Criteria prefers the reference when one
            // exists.
            filter.CriteriaText = filterModel.Value?.ToString() ?? string.Empty;
            filter.Criteria = filterModel.HasRefersTo() ? filterModel.GetRefersTo() : (filterModel.Value ?? string.Empty).ToString();
            return filter;
        }

        public FieldString BuildModel(DataSource dataSource)
        {
            // The criteria text is always stored as the value.
            FieldString filterModel = new FieldString(Criteria, dataSource, Name);
            filterModel.IsPassThroughFilter = IsPassThrough;
            filterModel.IsSplitByFilter = IsSplitByFilter;
            filterModel.SetLabel(Label);
            // For example, Criteria "=X" is stored both as the value and as RefersTo. LoadModel
            // then reads the reference back, so the expression survives a round trip.
            if (Criteria.StartsWith("="))
            {
                filterModel.SetRefersTo(Criteria);
            }
            return filterModel;
        }
    }
    /// <summary>
    /// An empty base with no members beyond ViewModelBase.
    /// </summary>
    public class NewPresentationBase : ViewModelBase
    {
        public NewPresentationBase()
        {

        }
    }
}
