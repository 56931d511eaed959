/*
 * Holds tabular query output column by column. ColumnNames lists the column keys, and _values
 * holds one list per column at the same position, with all lists kept the same length. Rows are
 * written by calling Next to open a row and then Add for each column. They are read by calling
 * InitReader once and then Read until it returns false, with GetValue for each column; writing and
 * reading share the single _currentIndex cursor. Column keys are field keys when a server query is
 * set and column position strings for master and union queries. GetValue uses whichever query is
 * set to find the field and convert Time and date values.
 */
namespace RalsaZo.Atlas.Common.PCL.Query
{
    using RalsaZo.Atlas.Common.PCL.AtlasType;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Collections.Concurrent;

    [KnownType(typeof(UnionQuery))]
    [KnownType(typeof(MasterQuery))]
    [KnownType(typeof(ServerQuery))]
    [KnownType(typeof(RalsaZo.Atlas.Common.PCL.Query.DataConnection))]
    [KnownType(typeof(Time))]
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10", IsReference = true)]
    public class QueryResult : IQueryResult
    {
        /// <summary>
        /// Columns come from the output fields of every data source of query, in the order
        /// DataSourcesList returns them, and no rows exist yet.
        /// </summary>
        public QueryResult(IServerQuery query)
        {
            this._serverQuery = query;
            InitValues();
        }

        public QueryResult(IServerQuery query, IEnumerable<IDictionary<string, object>> resultSet)
            : this(query)
        {
            // Each dictionary is one row; a column absent from it is stored as null, because
            // TryGetValue sets the out value to its default.
            foreach (var tmpResultSet in resultSet)
            {
                this.Next();

                foreach (var columnName in this.ColumnNames)
                {
                    object tmpObject;
                    tmpResultSet.TryGetValue(columnName, out tmpObject);
                    this.Add(columnName, tmpObject);
                }
            }
        }

        /// <summary>
        /// Rows are matched to columns by position, so element j of a row goes to columnNames[j],
        /// and a row shorter than the column list throws. No query is set here; the factory methods
        /// assign the server or union query afterwards.
        /// </summary>
        private QueryResult(IList<string> columnNames, IEnumerable<IList<object>> resultSet)
        {
            ColumnNames.AddRange(columnNames);
            for (int i = 0; i < columnNames.Count; i++)
            {
                _values.Add(new List<object>());
            }

            foreach (var tmpResultSet in resultSet)
            {
                this.Next();

                for (int i = 0; i < ColumnNames.Count; i++)
                {
                    var columnName = ColumnNames[i];
                    this.Add(columnName, tmpResultSet[i]);
                }
            }
        }

        public static QueryResult CreateServerResult(IServerQuery server, IList<string> columnNames, IEnumerable<IList<object>> resultSet)
        {
            var serverQueryResult = new QueryResult(columnNames, resultSet);
            serverQueryResult._serverQuery = server;
            return serverQueryResult;
        }

        public static QueryResult CreateUnionResult(IUnionQuery query, IList<string> columnNames, IEnumerable<IList<object>> resultSet)
        {
            var result = new QueryResult(columnNames, resultSet);
            result.UnionQuery = query;

            return result;
        }

        public QueryResult(IServerQuery query, List<IQueryResult> queryResultList)
            : this(query)
        {
            this.MergeQueryResults(queryResultList);
        }

        public QueryResult(IMasterQuery masterQuery)
        {
            this.MasterQuery = masterQuery;

            // Column keys are ColumnIndex values as strings; GetValue later parses a key back and
            // uses it as a position in masterQuery.Columns.
            foreach (Column column in masterQuery.Columns)
            {
                // Use position (Index?) to create a unique id for each column.
                this.ColumnNames.Add(column.ColumnIndex.ToString());
                _values.Add(new List<object>());
            }
        }

        public QueryResult(IUnionQuery unionQuery, IList<IQueryResult> queryResultList)
        {
            this.UnionQuery = unionQuery;

            // Maps a source result's column key, which is the source column's ColumnIndex as a
            // string, to this result's position key. Example: union columns whose ColumnIndex
            // values are 3 and 5 give "3" to "0" and "5" to "1".
            var columnMapping = new Dictionary<string, string>();

            for (int i = 0; i < unionQuery.Columns.Count; i++)
            {
                // Use position (Index?) to create a unique id for each column.
                this.ColumnNames.Add(i.ToString());
                columnMapping.Add(unionQuery.Columns[i].ColumnIndex.ToString(), i.ToString());
                _values.Add(new List<object>());
            }

            foreach (var result in queryResultList)
            {
                result.InitReader();
                while (result.Read())
                {
                    Next();
                    foreach (string columnName in result.ColumnNames)
                    {
                        // A source column key with no mapping throws KeyNotFoundException; values
                        // are read through the source's GetValue, so they arrive already
                        // converted.
                        this.Add(columnMapping[columnName], result.GetValue(columnName));
                    }
                }
            }
        }

        public IServerQuery ServerQuery { get { return _serverQuery; } }

        [DataMember]
        public IMasterQuery MasterQuery { get; set; }
        [DataMember]
        public IUnionQuery UnionQuery { get; set; }

        public List<string> ColumnNames
        {
            get { return _columnNameList; }
        }

        public void MergeQueryResults(IList<IQueryResult> queryResultList)
        {
            foreach (var result in queryResultList)
            {
                // Each source's cursor is reset here and is left past its last row afterwards.
                result.InitReader();
                while (result.Read())
                {
                    Next();
                    foreach (string columnName in this.ColumnNames)
                    {
                        // Columns of this result that the source lacks are filled with null, and
                        // source columns not in this result are dropped.
                        this.Add(columnName, result.ColumnNames.Contains(columnName) ? result.GetValue(columnName) : null);
                    }
                }
            }
        }

        public object GetValue(string fieldKey)
        {
            // A cursor of -1 means no row is selected: a new result, InitReader and Clear leave it
            // there until Read or Next moves it.
            if (_currentIndex == -1)
            {
                throw new Exception(INVALID_INDEX_EXCEPTION_MESSAGE);
            }

            object value = null;
            if (ColumnNames.Contains(fieldKey))
            {
                int tmpIndex = ColumnNames.IndexOf(fieldKey);
                value = _values[tmpIndex][_currentIndex];

                FieldOutputField field = null;
                if (this.ServerQuery != null)
                {
                    // The field found here decides the Time conversion below; a server query takes
                    // precedence when more than one kind of query is set.
                    field = this.ServerQuery.GetField(fieldKey);
                }
                else if (this.MasterQuery != null)
                {
                    // Master and union keys are position strings, so parsing the key gives the
                    // column's position in Columns.
                    var fieldColumn = this.MasterQuery.Columns[int.Parse(fieldKey)] as FieldColumn;
                    if (fieldColumn != null)
                    {
                        field = fieldColumn.Field;
                    }
                }
                else if (this.UnionQuery != null)
                {
                    var fieldColumn = this.UnionQuery.Columns[int.Parse(fieldKey)] as FieldColumn;
                    if (fieldColumn != null)
                    {
                        field = fieldColumn.Field;
                    }
                }
                else
                {
                    throw new Exception("Either one of a Server, Master or Union query needs to be set.");
                }

                // Example: an int 3600 read for a field whose computed type is Time becomes new
                // Time(3600).
                if (field != null && field.GetComputedType().Equals("Time") && value != null && value is int)
                {
                    value = new Time((int)value);
                }

                // A DateTime equal to 1900-01-01 00:00 counts as an empty date and is returned as
                // null.
                if (value != null && value.GetType().Equals(typeof(DateTime)) && value.Equals(AX_NULL_DATETIME))
                {
                    value = null;
                }

                // Remaining dates keep their ticks and are only relabelled as UTC, with no
                // time-zone shift.
                if (value != null && value is DateTime)
                {
                    // AX-1625 to added DateTime Kind to overcome specific datepart aggregation conversion problems.
                    value = DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc);
                }
            }
            else
            {
                // The message lists the available column keys, so the expected key format can be
                // seen.
                throw new Exception(string.Format("{0} - '{1}' ({2})",
                    INVALID_FIELD_KEY_EXCEPTION_MSG,
                    fieldKey,
                    string.Join(", ", ColumnNames)
                    ));
            }

            return value;
        }

        /// <summary>
        /// Returns null for a null value. With a format, it is applied to int, DateTime, double and
        /// long values; without one, ints and longs use N00 (grouped, no decimals), dates use G and
        /// doubles use N02. Example in en-US: int 1234567 gives "1,234,567" and double 2.5 gives
        /// "2.50". Other types, Time included, use plain ToString and ignore both format and
        /// cultureInfo.
        /// </summary>
        public string GetStringValue(string fieldKey, CultureInfo cultureInfo, string format = "")
        {
            string value = null;
            object result = GetValue(fieldKey);
            if (result != null)
            {
                var type = result.GetType();
                if (!String.IsNullOrEmpty(format))
                {
                    if (type.Equals(typeof(Int32)))
                    {
                        value = ((int)result).ToString(format, cultureInfo);
                    }
                    else if (type.Equals(typeof(DateTime)))
                    {
                        value = ((DateTime)result).ToString(format, cultureInfo);
                    }
                    else if (type.Equals(typeof(Double)))
                    {
                        value = ((double)result).ToString(format, cultureInfo);
                    }
                    else if (type.Equals(typeof(Int64)))
                    {
                        value = ((long)result).ToString(format, cultureInfo);
                    }
                    else
                    {
                        value = result.ToString();
                    }
                }
                else
                {
                    if (type.Equals(typeof(Int32)))
                    {
                        value = ((int)result).ToString("N00", cultureInfo);
                    }
                    else if (type.Equals(typeof(DateTime)))
                    {
                        value = ((DateTime)result).ToString("G", cultureInfo);
                    }
                    else if (type.Equals(typeof(Double)))
                    {
                        value = ((double)result).ToString("N02", cultureInfo);
                    }
                    else if (type.Equals(typeof(Int64)))
                    {
                        value = ((long)result).ToString("N00", cultureInfo);
                    }
                    else
                    {
                        value = result.ToString();
                    }
                }
            }

            return value;
        }

        public bool Read()
        {
            bool retval = false;
            // The cursor moves even when no row remains, so after the last row it sits one past
            // the end until InitReader resets it.
            _currentIndex++;
            // The row count is taken from the first column, because all columns have equal length.
            if (!_values.Count.Equals(0) && _currentIndex < _values[0].Count)
                retval = true;

            return retval;
        }

        /// <summary>
        /// Writes into the row the cursor points at, so Next must have been called first; with the
        /// cursor at -1 or past the last row, the list indexer throws.
        /// </summary>
        public void Add(string fieldKey, object value)
        {
            if (ColumnNames.Contains(fieldKey))
            {
                int tmpIndex = ColumnNames.IndexOf(fieldKey);
                _values[tmpIndex][_currentIndex] = value;
            }
            else
            {
                throw new Exception(INVALID_FIELD_KEY_EXCEPTION_MSG + " - " + fieldKey);
            }
        }

        public void Next()
        {
            _currentIndex++;
            // Without a preset size, opening a row appends a null slot to every column; with
            // ResultSize set, the slots already exist and Next only moves the cursor.
            if (!ResultSizeSet)
            {
                foreach (List<object> valueList in _values)
                {
                    valueList.Add(null);
                }
            }
        }

        private bool ResultSizeSet { get; set; }
        /// <summary>
        /// Allows setting the result size in advance instead of adding value null with
        /// every read. This is a performance improvement.
        /// </summary>
        public int ResultSize
        {
            set
            {
                // Rebuilds the column list from the server query and preallocates value null slots
                // per column, discarding any rows already held; a server query must be set, since
                // InitValues walks its data sources.
                InitValues(value);
                ResultSizeSet = true;
            }
        }

        private void InitValues(int count = 0)
        {
            // Both lists are replaced, so the columns are always re-derived from the current data
            // sources.
            this._values = this._values = new List<List<object>>();
            this._columnNameList = new List<string>();
            // A single template array; ToList copies it, so each column gets its own list.
            // Example: count 3 gives every column [null, null, null].
            var nullObject = count.Equals(0) ? null : new object[count];
            foreach (DataSource dataSource in this._serverQuery.DataSourcesList)
            {
                foreach (FieldOutputField field in dataSource.OutputFields.Values)
                {
                    this.ColumnNames.Add(field.Key);
                    this._values.Add(count.Equals(0) ? new List<object>() : nullObject.ToList());
                }
            }
        }

        public int Index
        {
            get { return _currentIndex; }
        }
        public void MoveTo(int index)
        {
            // Only positions of existing rows are accepted, so an empty result rejects every
            // index.
            if (index >= 0 && index < this.Count())
            {
                _currentIndex = index;
            }
            else
            {
                throw new Exception("Invalid index");
            }
        }

        public void Clear()
        {
            // Columns and their keys remain; only the rows are removed.
            foreach (List<object> rawList in _values)
            {
                rawList.Clear();
            }

            _currentIndex = -1;
        }

        /// <summary>
        /// Must be called before iteration. Resets index to start.
        /// </summary>
        public void InitReader()
        {
            _currentIndex = -1;
        }

        /// <summary>
        /// Returns row count (rows per column always equal)
        /// </summary>
        public int Count()
        {
            if (_values.Count.Equals(0))
            {
                return 0;
            }
            else
            {
                return _values[0].Count;
            }
        }

        public void RemoveIndex(int index)
        {
            if (_values != null)
            {
                foreach (List<object> rawList in _values)
                {
                    // The row is removed from every column, so the lists stay the same length.
                    rawList.RemoveAt(index);
                }

                // Fix index
                if (_currentIndex < 0)
                {
                    _currentIndex = 0;
                }

                // The cursor is clamped into the remaining rows. Example: with 5 rows and the
                // cursor on 4, removing a row leaves 4 rows and the cursor on 3; removing the only
                // row leaves the cursor at -1.
                int count = Count();
                if (_currentIndex >= count)
                {
                    _currentIndex = count - 1;
                }
            }
        }

        public void RemoveRange(int startIndex, int count)
        {
            if (_values != null)
            {
                foreach (List<object> rawList in _values)
                {
                    // List.RemoveRange throws when startIndex plus count reaches past the last
                    // row.
                    rawList.RemoveRange(startIndex, count);
                }

                // Fix index
                if (_currentIndex < 0)
                {
                    _currentIndex = 0;
                }

                // The cursor is clamped the same way as in RemoveIndex.
                int lenght = Count();
                if (_currentIndex >= lenght)
                {
                    _currentIndex = lenght - 1;
                }
            }
        }

        [DataMember]
        private IServerQuery _serverQuery;
        [DataMember]
        private List<string> _columnNameList = new List<string>();
        /// <summary>
        /// Column-major storage: _values[i] holds every row's value for ColumnNames[i].
        /// </summary>
        [DataMember]
        private List<List<object>> _values = new List<List<object>>();
        /// <summary>
        /// The cursor is serialized with the data, so a deserialized result keeps its position;
        /// call InitReader before reading it from the start.
        /// </summary>
        [DataMember]
        private int _currentIndex = -1;
        private const string INVALID_INDEX_EXCEPTION_MESSAGE = "Call the Read method to read the next set of values.";
        private const string INVALID_FIELD_KEY_EXCEPTION_MSG = "Invalid field key.";
        public const string NO_DATA_LABEL = "No data(Atlas)";
        /// <summary>
        /// GetValue reports this date as null.
        /// </summary>
        private static readonly DateTime AX_NULL_DATETIME = new DateTime(1900, 1, 1);
    }
}
