namespace RalsaZo.Atlas.Common.PCL.Query
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;

    //could instead derive from either FielString, FieldOutputField or FieldRelation, but that may complicate the serialization, 
    //so stay with the same pattern at the moment

    /// <summary>
    /// Encapsulates the AX Query datasource field original object.
    /// </summary>
    [DataContract(IsReference = true, Namespace = "http://www.vendor.example/JetUploader10")]
    [KnownType(typeof(FieldString))]
    [KnownType(typeof(FieldOutputField))]
    [KnownType(typeof(FieldRelation))]
    public abstract class Field : IField
    {
        #region Fields

        [DataMember]
        private object _value;
        [DataMember]
        private string _dsName;
        [DataMember]
        private string _name;
        /// <summary>
        /// Defaults to -1 when no id is known.
        /// </summary>
        [DataMember]
        private int _axFieldId = -1; //used in saving metadata to a new Atlas worksheet, used in searchByDS and export excel metadata
        [DataMember]
        private string _dataSourceKey = string.Empty;
        [DataMember]
        private Dictionary<string, string> _attributes = new Dictionary<string, string>();

        #endregion //Fields

        protected Field()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Field" /> class.
        /// The field id will default to -1
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="dataSource">The dataSource.</param>
        /// <param name="name">The name of the field. For fieldrelations, this will be the reference name</param>
        protected Field(object value, DataSource dataSource, string name)
        {
            Value = value;
            // The data source key is copied at construction, so later renames need
            // OnDataSourceRenamed to keep the field in step.
            _dataSourceKey = dataSource.Key;
            _dsName = dataSource.Name;
            _name = name;
        }
        /// <summary>
        /// Datasource Key - hierarchy of dataSources to which the field belongs
        /// </summary>
        public string DataSourceKey
        {
            get { return _dataSourceKey; }
        }

        /// <summary>
        /// Aggregation for output fields - used where the field is of atr 
        /// type <see cref="FieldOutputField"/> - otherwise throws a NotImplementedException
        /// </summary>
        public virtual Aggregation Aggregation
        {
            get
            {
                // Only FieldOutputField overrides this; reading or writing on other field types
                // throws.
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Sort Order for output fields - used where the field is of attr 
        /// type <see cref="FieldOutputField"/> - otherwise throws a NotImplementedException
        /// </summary>
        public virtual SortOrder SortOrder
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Gets or Sets the field name e.g. Target_CustAccount
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Gets or Sets the field id.
        /// We make use of this field when searching by DataSource and the  
        /// field has no name (e.g. it will be empty string) but the id
        /// indicates where the field is positioned
        /// </summary>
        public int Id
        {
            get
            {
                return _axFieldId;
            }
            set
            {
                _axFieldId = value;
            }
        }

        #region ToString

        /// <summary>
        /// Converts to string
        /// </summary>
        /// <returns>
        /// The field value as a string
        /// </returns>
        [SuppressMessage("Microsoft.Globalization", "CA1306:SetLocaleForDataTypes")]
        public override string ToString()
        {
            // Returns an empty string if Value is null, as it always is for FieldRelation.
            return Value == null ? string.Empty : Value.ToString();
        }

        #endregion //ToString

        /// <summary>
        /// Gets or sets the attributes.
        /// </summary>
        /// <value>
        /// The attributes.
        /// </value>
        public Dictionary<String, String> Attributes
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _attributes; }
            [System.Diagnostics.DebuggerStepThrough]
            set { _attributes = value; }
        }

        /// <summary>
        /// raw excel value to be used as a range for this DS.
        /// </summary>
        public object Value
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _value; }
            [System.Diagnostics.DebuggerStepThrough]
            set { _value = value; }
        }

        public string DsName
        {
            get
            {
                if (_dsName == null)
                {
                    // Takes the last segment of the key, then the part after the first internal
                    // separator. Throws if that segment has no internal separator.
                    string[] datasourceSegments = DataSourceKey.Split(DataSource.MULTIPLE_DATA_SOURCE_SEPERATOR);
                    _dsName = datasourceSegments[datasourceSegments.Length - 1].Split(DataSource.INTERNAL_DATA_SOURCE_SEPERATOR)[1];
                }
                return _dsName;
            }
        }

        public string Key
        {
            // Derived on each read from the data source key and name, so it changes when the data
            // source is renamed or the name is set.
            get { return Constants.CreateFieldKey(_dataSourceKey, _name); }
        }

        public static string CreateFieldKey(string name, DataSource dataSource)
        {
            return Constants.CreateFieldKey(dataSource.Key, name);
        }

        /// <summary>
        /// Refreshes the copied data source key and name after the data source changes.
        /// </summary>
        public void OnDataSourceRenamed(DataSource dataSource)
        {
            _dataSourceKey = dataSource.Key;
            _dsName = dataSource.Name;
        }

        [DataMember]
        public bool IsPassThroughFilter { get; set; }
    }
}
