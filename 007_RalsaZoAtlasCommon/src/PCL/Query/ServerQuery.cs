/*
 * Describes a query over one or more data sources. The sources are kept in a dictionary under
 * their keys, next to a data connection, a query type and string attributes such as the record
 * limit. Sources are added through AddDataSource, which also numbers sources that share a name.
 * The first source the dictionary yields is cached as the primary source. GetFullFieldKey and
 * GetField resolve field names against these sources, and the primary source is the one reached
 * without an alias.
 */
namespace RalsaZo.Atlas.Common.PCL.Query
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Serilog;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;

    [DataContract(Namespace = "http://www.vendor.example/JetUploader10", IsReference = true)]
    [KnownType(typeof(DataConnection))]
    public class ServerQuery : IServerQuery
    {
        Guid _id
        {
            get;
            set;
        }

        public Guid Id
        {
            get
            {
                // Generated lazily on first read; _id is not a data member, so a deserialized
                // query gets a new identifier the first time Id is read.
                var tmp = _id;
                if (tmp.Equals(default(Guid)))
                {
                    _id = tmp = Guid.NewGuid();
                }

                return _id;
            }
        }

        public ServerQuery()
        {
            Attributes = new Dictionary<AtlasQueryAttributeName, string>();
        }

        [DataMember]
        public Dictionary<AtlasQueryAttributeName, string> Attributes { get; set; }

        [DataMember]
        private IDataConnection _dataConnection = new DataConnection();
        [DataMember]
        private Dictionary<string, DataSource> _dataSources = new Dictionary<string, DataSource>();

        [IgnoreDataMember]
        public List<DataSource> DataSourcesList
        {
            get
            {
                // Returns a new list, so changes to it do not reach the query.
                List<DataSource> result = new List<DataSource>(_dataSources.Values);
                return result;
            }
            set
            {
                // The setter adds to the existing sources instead of replacing them, and a key
                // already present makes AddDataSource throw.
                foreach (var ds in value)
                {
                    AddDataSource(ds);
                }
            }
        }

        public Dictionary<string, DataSource> DataSourcesDict
        {
            get
            {
                return _dataSources;
            }
        }

        public void DataSourcesClear()
        {
            this._dataSources = new Dictionary<string, DataSource>();
            // The cached primary source is reset too, so the next read picks one from the new set.
            this._primaryDataSource = null;
        }

        /// <summary>
        /// When this query is sent to the Maintenance Service, it will attempt to limit the amount of records it returns up to this value.
        /// If this value is null then the Maintenance Service decides what is best.
        /// The Maintenance Service may choose to return more records (i.e. don't round out a group), or return fewer records (i.e. partial pages)
        /// </summary>
        public uint? RecordLimit
        {
            get
            {
                uint? result = null;
                string sRows;
                uint pageRows;
                // The limit is stored in Attributes as text; a missing or unparsable entry, such
                // as a negative number, reads as null.
                if (this.Attributes.TryGetValue(AtlasQueryAttributeName.RecordLimit, out sRows))
                {
                    if (UInt32.TryParse(sRows, out pageRows))
                    {
                        result = pageRows;
                    }
                }

                return result;
            }
            set
            {
                if (value.HasValue)
                {
                    // Setting null removes the entry instead of storing an empty value.
                    this.Attributes[AtlasQueryAttributeName.RecordLimit] = value.ToString();
                }
                else
                {
                    this.Attributes.Remove(AtlasQueryAttributeName.RecordLimit);
                }
            }
        }

        #region Functional Methods

        public void AddDataSource(DataSource dataSource)
        {
            string key = dataSource.Key;

            // Dictionary.Add throws ArgumentException on a duplicate key, before any occurrence
            // count changes.
            _dataSources.Add(key, dataSource);

            var nameParts = key.Split(new[] { '~' }); // Key is the full name (database~catalog.schema.name)
            // Takes the text after the last '~' and keeps its second dot-separated segment.
            // Example: "db~cat.sch.tbl" yields "sch"; text with no dot there throws
            // IndexOutOfRangeException.
            string name = nameParts[nameParts.Length - 1].Split(new[] { ".".ToCharArray()[0] })[1];

            // Sources sharing that name get Index 1, 2, 3 in the order they are added; the counts
            // are kept across ClearDataSources and RemoveDataSources.
            if (_dataSourceOccurence.ContainsKey(name))
            {
                _dataSourceOccurence[name] = _dataSourceOccurence[name] + 1;
                dataSource.Index = _dataSourceOccurence[name];
            }
            else
            {
                _dataSourceOccurence.Add(name, 1);
                dataSource.Index = 1;
            }
        }

        public int DataSourcesCount
        {
            get
            {
                return _dataSources.Count;
            }
        }

        public DataSource GetDataSource(string dataSourceKey)
        {
            DataSource dataSource = null;

            if (_dataSources.ContainsKey(dataSourceKey))
            {
                dataSource = _dataSources[dataSourceKey];
            }

            return dataSource;
        }

        public void ClearDataSources()
        {
            _primaryDataSource = null;
            _dataSources = new Dictionary<string, DataSource>();
        }

        [DataMember]
        private readonly Dictionary<string, int> _dataSourceOccurence = new Dictionary<string, int>();
        #endregion

        #region DataBinding (Wrapped Properties)
        [DataMember]
        private DataSource _primaryDataSource;
        public DataSource PrimaryDataSource
        {
            get
            {
                // Takes the first entry the dictionary enumerates and caches it. The cache is
                // reset only by DataSourcesClear and ClearDataSources, and it stays null while
                // there are no sources.
                if (_primaryDataSource == null)
                {
                    if (!_dataSources.Count.Equals(0))
                    {
                        foreach (DataSource ds in _dataSources.Values)
                        {
                            _primaryDataSource = ds;
                            break;
                        }
                    }
                }

                return _primaryDataSource;
            }
        }

        [DataMember]
        private QueryType _queryType;
        public QueryType QueryType
        {
            get
            {
                return _queryType;
            }
            set
            {
                _queryType = value;
            }
        }

        public bool HasAggregation()
        {
            // Delegates to the primary source, so at least one data source must exist.
            return PrimaryDataSource.HasAggregation();
        }

        #endregion

        #region Utility
        public void RemoveDataSources(List<string> dataSourceToRemove)
        {
            foreach (string key in dataSourceToRemove)
            {
                // Keys not present are ignored, because Dictionary.Remove returns false for them.
                _dataSources.Remove(key);
            }
        }

        public List<FieldString> GetRangeFields()
        {
            // Range fields of every source are flattened in dictionary order; a value that is not
            // a FieldString makes Cast throw InvalidCastException.
            return this._dataSources.Values.SelectMany(ds => ds.RangeFields.Values.Cast<FieldString>())
                .ToList();
        }
        /// <summary>
        /// Clears out all FieldOutputFields Information
        /// </summary>
        public void ClearAllOutputFields()
        {
            foreach (DataSource ds in this._dataSources.Values)
            {
                ds.OutputFields.Clear();
            }
        }

        /// <summary>
        /// Clears out all Filterd Fields
        /// </summary>
        public void ClearAllRangeFields()
        {
            foreach (DataSource ds in this._dataSources.Values)
            {
                ds.RangeFields.Clear();
            }
        }

        /// <summary>
        /// Creates the full field key from the user-friendly field name.
        /// The field key is always fully qualified.
        /// Only fields in the primary data source
        /// should be should use the user friendly name because
        /// data sources are changed based on selected fields.
        /// </summary>
        public string GetFullFieldKey(string field)
        {
            // Set aliases
            var aliases = new Dictionary<string, DataSource>();
            foreach (var tmpDataSource in DataSourcesList)
            {
                // Compared by reference, so only the primary source gets the empty alias.
                if (tmpDataSource == PrimaryDataSource)
                {
                    aliases[string.Empty] = tmpDataSource; // No Alias is the PrimaryDataSource
                }
                else
                {
                    // Every other source gets the alias that Constants.GetNewDataSourceAlias
                    // returns for the aliases assigned so far.
                    aliases[Constants.GetNewDataSourceAlias(aliases)] = tmpDataSource;
                }
            }

            // Search for Alias
            var regex = new Regex("^(?:(?<Alias>" + Constants.DATASOURCE_ALIAS_PREFIX
                                    + @"\d+)\.)?" + Constants.GetEncodedNamePatternMatchFormat("FieldKey") + "$");
            // The pattern accepts an optional alias, made of DATASOURCE_ALIAS_PREFIX, digits and a
            // dot, followed by an encoded field name that must run to the end of the string.
            var match = regex.Match(field);
            if (match.Success)
            {
                var group = match.Groups["Alias"];
                bool noAlias = !group.Success;
                // The captured name is decoded before the full key is built.
                string value = Constants.DecodeName(match.Groups["FieldKey"].Value);
                DataSource ds;
                if (noAlias)
                {
                    ds = PrimaryDataSource;
                }
                else if (aliases.ContainsKey(group.Value))
                {
                    ds = aliases[group.Value];
                }
                else
                {
                    // An alias that is well formed but belongs to no source is an error rather
                    // than being passed through.
                    throw new KeyNotFoundException($"Alias '{group.Value}' not found. Available aliases: '{string.Join(", ", aliases.Select(entry => entry.Key))}'");
                }

                return Field.CreateFieldKey(value, ds);
            }

            return field; // Nothing matched so return original value;
        }

        /// <summary>
        /// Find the field of the provided key from all data sources' outputfields.
        /// </summary>
        public FieldOutputField GetField(string fieldKey)
        {
            // Fields is rebuilt on every call, so this is a linear scan over all output fields; it
            // returns null when no key matches and the first match when keys repeat across
            // sources.
            return Fields.FirstOrDefault(field => field.Key == fieldKey);
        }

        public List<FieldOutputField> Fields
        {
            get { return this.DataSourcesList.SelectMany(ds => ds.OutputFields.Values).ToList(); }
        }

        public IDataConnection DataConnection
        {
            get
            {
                return _dataConnection;
            }
            set
            {
                _dataConnection = value;
            }
        }

        public void RenameDataSource(string oldName, string newName)
        {
            // Renaming can change a source's key, so the dictionary is rebuilt with the keys read
            // after Rename; two sources ending with the same key make Add throw.
            var tmpList = _dataSources.Values.ToList();
            _dataSources.Clear();
            foreach (var tmpDS in tmpList)
            {
                tmpDS.Rename(oldName, newName);
                _dataSources.Add(tmpDS.Key, tmpDS);
            }
        }

        #endregion
    }
}
