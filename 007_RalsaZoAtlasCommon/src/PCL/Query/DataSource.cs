namespace RalsaZo.Atlas.Common.PCL.Query
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Encapsulates the AX Query dataSource object. The DataSource Types can be found in <see cref="DataSourceType"/>.
    /// </summary>
    [DataContract(IsReference = true, Namespace = "http://www.vendor.example/JetUploader10")]
    public class DataSource
    {
        #region Constants

        /// <summary>
        /// The MULTIPLE dat a_ SOURC e_ SEPERATOR
        /// </summary>
        public const char MULTIPLE_DATA_SOURCE_SEPERATOR = '~';

        /// <summary>
        /// The INTERNA l_ DAT a_ SOURC e_ SEPERATOR
        /// </summary>
        public const char INTERNAL_DATA_SOURCE_SEPERATOR = '.';

        #endregion

        /// <summary>
        /// Adapts the data source.
        /// </summary>
        /// <param name="type">The dataSource type.</param>
        /// <param name="name">The dataSource name.</param>
        /// <param name="label">The readable label of dataSource</param>
        /// <param name="idAxDataSource">index of dataSource.</param>
        /// <returns>The adapted data source.</returns>
        public static DataSource Create(DataSourceType type, string name, string label = "",
                                        int idAxDataSource = -1)
        {
            // The id defaults to -1 and the label to empty; no parent field is set, so Key is
            // built from type and name only.
            DataSource ds = new DataSource(type, name, label, idAxDataSource);
            return ds;
        }

        /// <summary>
        /// Used when the fields of master dss will be displayed, but they need to come from the detail dss
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <param name="parentField">The parent field.</param>
        /// <param name="parentDs">The parent ds.</param>
        /// <param name="relatedFieldName"></param>
        /// <returns></returns>
        public static DataSource CreateByFieldJoin(DataSourceType type, string name, IField parentField, DataSource parentDs, string relatedFieldName)
        {
            // Stores both key and name of the parent field and its data source, so that Key is
            // later derived from the parent field key.
            DataSource ds = new DataSource(type, name, parentField.Key, parentField.Name, parentDs.Key, parentDs.Name, relatedFieldName);
            return ds;
        }

        public static DataSource CreateByFieldJoin(DataSourceType type, string name, string parentFieldName, DataSource parentDs, string relatedFieldName)
        {
            // The parent field key is built from the parent data source's Key, so parentDs must
            // already have a stable name.
            string key = Field.CreateFieldKey(parentFieldName, parentDs);
            DataSource ds = new DataSource(type, name, key, parentFieldName, parentDs.Key, parentDs.Name, relatedFieldName);
            return ds;
        }

        /// <summary>
        /// The label argument is not stored; the label of the new data source stays empty.
        /// </summary>
        public static DataSource CreateByFieldJoin(DataSourceType type, string name, string label, DataSource parentDs, IField parentField, string relatedFieldName)
        {
            DataSource ds = new DataSource(type, name, parentField.Key, parentField.Name, parentDs.Key, parentDs.Name, relatedFieldName);
            return ds;
        }

        /// <summary>
        /// Used when the fields of master dss will be displayed, but they need to come from the detail dss
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <param name="relationField">The relation field.</param>
        /// <param name="parentDs">The parent ds.</param>
        /// <returns></returns>
        public static DataSource CreateByRelationJoin(DataSourceType type, string name, IField relationField, DataSource parentDs)
        {
            // An empty related field name together with a parent data source name makes
            // IsRelationJoin true.
            DataSource ds = new DataSource(type, name, relationField.Key, relationField.Name, parentDs.Key, parentDs.Name, string.Empty);
            return ds;
        }

        public static DataSource CreateByRelationJoin(DataSourceType type, string name, string relationName, DataSource parentDs)
        {
            // Passes an empty related field name, which marks the result as a relation join.
            DataSource ds = CreateByFieldJoin(type, name, relationName, parentDs, "");
            return ds;
        }

        /// <summary>
        /// Used when the fields of master dss will be displayed, but they need to come from the detail dss
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <param name="label">The label.</param>
        /// <param name="parentDs">The parent ds.</param>
        /// <param name="relationField">The relation field.</param>
        /// <returns></returns>
        public static DataSource CreateByRelationJoin(DataSourceType type, string name, string label, DataSource parentDs, IField relationField)
        {
            // The label argument is not stored here either.
            DataSource ds = new DataSource(type, name, relationField.Key, relationField.Name, parentDs.Key, parentDs.Name, "");
            return ds;
        }

        #region Fields

        [DataMember]
        private int _id = -1;
        [DataMember]
        private string _name = "";
        [DataMember]
        private string _label = "";
        [DataMember]
        private DataSourceType _type;
        [DataMember]
        private Dictionary<string, FieldOutputField> _outputFields = new Dictionary<string, FieldOutputField>();
        [DataMember]
        private Dictionary<string, Field> _rangeFields = new Dictionary<string, Field>();
        [DataMember]
        private string _refersTo = string.Empty;
        [DataMember]
        private string _outputFieldKey0 = string.Empty;
        [DataMember]
        Dictionary<string, DataSource> _childDataSources = new Dictionary<string, DataSource>();
        [DataMember]
        private int _index = 1;
        /// <summary>
        /// Cached value; null means Key is recomputed on next read, which Rename relies on.
        /// </summary>
        [DataMember]
        private string _key;
        /// <summary>
        /// These parent values are readonly and set only by the join constructor; the plain
        /// constructor leaves them null.
        /// </summary>
        [DataMember]
        private readonly string _parentDataSourceName;
        [DataMember]
        private readonly string _parentFieldDataSourceKey;
        [DataMember]
        private readonly string _parentFieldKey;
        [DataMember]
        private readonly string _parentFieldName;
        [DataMember]
        private readonly string _relatedFieldName;
        [DataMember]
        private DataSourceJoinMode _joinMode;
        [DataMember]
        private DataSourceFetchMode _fetchMode;
        [DataMember]
        private bool _ignore;
        #endregion //Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSource" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <param name="label">The label.</param>
        /// <param name="idAxDataSource">The id ax data source.</param>
        private DataSource(DataSourceType type, string name, string label = "", int idAxDataSource = -1)
        {
            // Parent field key stays null here, so Key uses the non-child key format.
            _type = type;
            _name = name;
            _id = idAxDataSource;
            Label = label;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSource" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <param name="parentFieldKey">Key of the parent field.</param>
        /// <param name="parentFieldName">Name of the parent field.</param>
        /// <param name="parentFieldDataSourceKey">Parent Field DataSource Key</param>
        /// <param name="relatedFieldName">Detail dss field corresponding to the master ds field name</param>
        private DataSource(DataSourceType type, string name, string parentFieldKey, string parentFieldName, string parentFieldDataSourceKey, string parentDataSourceName, string relatedFieldName)
        {
            // Id keeps its default of -1 and Label stays empty for join-created data sources.
            _type = type;
            _name = name;
            _parentFieldKey = parentFieldKey;
            _parentFieldDataSourceKey = parentFieldDataSourceKey;
            _relatedFieldName = relatedFieldName;
            _parentDataSourceName = parentDataSourceName;
            _parentFieldName = parentFieldName;
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets the data source name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets or sets the output fields.
        /// </summary>
        /// <value>The fields.</value>
        public Dictionary<string, FieldOutputField> OutputFields
        {
            get
            {
                return _outputFields;
            }
            set
            {
                _outputFields = value;
            }
        }

        /// <summary>
        /// Range fields collection.
        /// </summary>
        public Dictionary<string, Field> RangeFields
        {
            get
            {
                return _rangeFields;
            }
            set
            {
                _rangeFields = value;
            }
        }

        /// <summary>
        /// Gets the type of the data source.
        /// </summary>
        /// <value>The type of the data source.</value>
        public DataSourceType DataSourceType
        {
            get
            {
                return _type;
            }
        }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>The label.</value>
        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
            }
        }

        /// <summary>
        /// This property is only used when AutoLookuping detail datasources are used. 
        /// It determines the master datasource that the autolookup was created for
        /// </summary>
        public string RefersTo
        {
            get
            {
                return _refersTo;
            }
            set
            {
                _refersTo = value;
            }
        }

        /// <summary>
        /// Gets or sets the sorting field index.
        /// </summary>
        /// <value>The sorting field index.</value>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public string OutputFieldKey0
        {
            get
            {
                // Lazily picks the first key of the output fields and caches it; with no output
                // fields it stays empty and is retried on the next read.
                if (_outputFieldKey0.Length.Equals(0))
                {
                    // Dictionary key order is the enumeration order, so which key is chosen
                    // depends on insertion order and is not guaranteed stable.
                    if (!_outputFields.Count.Equals(0))
                    {
                        foreach (string fieldKey in _outputFields.Keys)
                        {
                            // we only need any field Key to represent RecId,
                            // since the record from this datasource expect to have same id
                            _outputFieldKey0 = fieldKey;
                            break;
                        }
                    }
                }
                return _outputFieldKey0;
            }
        }

        /// <summary>
        /// Has aggregation.
        /// </summary>
        /// <returns><c>true</c> if this data source has aggregation.</returns>
        public bool HasAggregation()
        {
            bool aggregationFound = false;

            // Only this data source's own output fields are checked, not those of child data
            // sources.
            foreach (FieldOutputField outputField in _outputFields.Values)
            {
                if (outputField.Aggregation != Aggregation.None)
                {
                    aggregationFound = true;
                    break;
                }
            }

            return aggregationFound;
        }

        /// <summary>
        /// A list of child data sources
        /// </summary>
        public Dictionary<string, DataSource> ChildDataSources
        {
            get
            {
                return _childDataSources;
            }
            set
            {
                _childDataSources = value;
            }
        }

        /// <summary>
        /// Data Source index
        /// </summary>
        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
            }
        }


        /// <summary>
        /// The related (detail) field name that is related with the field from the parent data source. 
        /// Needed if the parent data source has a non-foreign key relation with the detail ds
        /// </summary>
        public string RelatedFieldName
        {
            get
            {
                return _relatedFieldName;
            }
        }

        public string ParentDataSourceName
        {
            get
            {
                return _parentDataSourceName;
            }
        }

        /// <summary>
        /// Name of the field in parent data source that specifies a relation with this data source
        /// </summary>
        public string ParentFieldName
        {
            get
            {
                return _parentFieldName;
            }
        }

        public string ParentFieldKey
        {
            get
            {
                return _parentFieldKey;
            }
        }

        public string ParentFieldDataSourceKey
        {
            get
            {
                return _parentFieldDataSourceKey;
            }
        }

        public DataSourceJoinMode JoinMode
        {
            get
            {
                return _joinMode;
            }
            set
            {
                _joinMode = value;
            }
        }

        public DataSourceFetchMode FetchMode
        {
            get
            {
                return _fetchMode;
            }
            set
            {
                _fetchMode = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DataSource"/> is ignored.
        /// </summary>
        /// <value><c>true</c> if ignored; otherwise, <c>false</c>.</value>
        public bool Ignore
        {
            get
            {
                return _ignore;
            }
            set
            {
                _ignore = value;
            }
        }

        /// <summary>
        /// Recursively drops child data sources that have neither filters nor output fields
        /// anywhere below them; removed keys are appended to dataSourceRemoved.
        /// </summary>
        public void CleanDataSource(List<string> dataSourceRemoved)
        {
            List<string> dssToBeRemoved = new List<string>();
            // Removal is deferred to a second loop because the dictionary cannot be changed while
            // it is being enumerated.
            foreach (DataSource childDS in _childDataSources.Values)
            {
                if (!childDS.FilterFieldsExists() && !childDS.OutputFieldsExists())
                {
                    //no output or filter fields are present, remove the no need data source from the query
                    dssToBeRemoved.Add(childDS.Key);
                }
                // Recurses even into a child already marked for removal, so its own descendants'
                // keys are also reported.
                childDS.CleanDataSource(dataSourceRemoved);
            }

            foreach (string dsKey in dssToBeRemoved)
            {
                _childDataSources.Remove(dsKey);
            }
            dataSourceRemoved.AddRange(dssToBeRemoved);
        }

        /// <summary>
        /// True if this data source or any descendant has at least one output field.
        /// </summary>
        private bool OutputFieldsExists()
        {
            bool result = false;

            if (_outputFields.Count > 0)
            {
                result = true;
            }
            else
            {
                // An empty or fully walked enumerator yields null for Current, which ends the
                // loop; a null child value would also stop it early.
                var enumerator = _childDataSources.Values.GetEnumerator();
                enumerator.MoveNext();
                var childDS = enumerator.Current;
                while (!result && childDS != null)
                {
                    result = childDS.OutputFieldsExists();
                    enumerator.MoveNext();
                    childDS = enumerator.Current;
                }
            }

            return result;
        }

        /// <summary>
        /// True if this data source or any descendant has at least one range field.
        /// </summary>
        public bool FilterFieldsExists()
        {
            bool returnValue = false;

            if (_rangeFields.Count > 0)
            {
                returnValue = true;
            }
            else
            {
                var enumerator = _childDataSources.Values.GetEnumerator();
                enumerator.MoveNext();
                var childDS = enumerator.Current;
                while (!returnValue && childDS != null)
                {
                    returnValue = childDS.FilterFieldsExists();
                    enumerator.MoveNext();
                    childDS = enumerator.Current;
                }
            }

            return returnValue;
        }
        /// <summary>
        /// Replaces the range dictionary rather than clearing it, so any outside holder of the old
        /// dictionary keeps its entries.
        /// </summary>
        public void ClearAllFilters()
        {
            RangeFields = new Dictionary<string, Field>();
            foreach (DataSource childDS in _childDataSources.Values)
            {
                childDS.ClearAllFilters();
            }
        }

        public string Key
        {
            get
            {
                // Computed once and cached; Rename resets it to null so the new name is picked up.
                if (_key == null)
                {
                    // A child key embeds the parent field key, so renaming a parent changes the
                    // keys its children would compute only after their cache is reset.
                    if (ParentFieldKey != null)
                    {
                        _key = Constants.CreateChildDataSourceKey(ParentFieldKey, _type, _name);
                    }
                    else
                    {
                        _key = Constants.CreateDataSourceKey(_type, _name);
                    }
                }
                return _key;
            }
        }

        public string RecId
        {
            get { return $"{Key}.RecId"; }
        }

        public bool IsRelationJoin
        {
            get
            {
                // A relation join has a parent but no related field; a field join has both.
                return !string.IsNullOrEmpty(ParentDataSourceName) && string.IsNullOrEmpty(RelatedFieldName);
            }
        }

        /// <summary>
        /// Renames every data source in this subtree whose name matches, ignoring case, and rekeys
        /// the affected fields and child entries. Returns true if any match was found.
        /// </summary>
        public bool Rename(string oldName, string newName)
        {
            bool renamed = false;

            if (Name.Equals(oldName, StringComparison.CurrentCultureIgnoreCase))
            {
                renamed = true;
                _name = newName;
                //modify the key, because the key is derived from the name
                string oldKey = Key;
                _key = null;
                _outputFieldKey0 = string.Empty;
                //now modify all fields that contain keys based off this datasource
                List<FieldOutputField> outputFields = OutputFields.Values.ToList();
                // The dictionaries are rebuilt because each field key contains the data source key
                // and so changes with the rename.
                OutputFields.Clear();
                foreach (FieldOutputField outputField in outputFields)
                {
                    if (outputField.DataSourceKey.Equals(oldKey))
                    {
                        outputField.OnDataSourceRenamed(this);
                    }
                    // Fields from other data sources are re-added under their unchanged keys.
                    OutputFields.Add(outputField.Key, outputField);
                }
                List<Field> rangeFields = RangeFields.Values.ToList();
                RangeFields.Clear();
                foreach (Field rangeField in rangeFields)
                {
                    if (rangeField.DataSourceKey.Equals(oldKey))
                    {
                        rangeField.OnDataSourceRenamed(this);
                    }
                    RangeFields.Add(rangeField.Key, rangeField);
                }
            }

            //now iterate through all child dataSources as well
            var childDataSources = ChildDataSources.Values.ToList();
            // Children are re-inserted under their possibly new keys; the indexer overwrites if
            // two children end up with the same key.
            ChildDataSources.Clear();
            foreach (DataSource ds in childDataSources)
            {
                if (ds.Rename(oldName, newName))
                {
                    renamed = true;
                }
                // Key on a child that was not renamed still returns its cached value.
                ChildDataSources[ds.Key] = ds;
            }
            return renamed;
        }

    }
}
