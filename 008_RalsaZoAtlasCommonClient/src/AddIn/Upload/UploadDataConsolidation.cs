/*
 * Turns upload templates into typed, row-aligned data ready to upload. ResolveUploadTemplate
 * drives everything: it first resolves every template's server query and strips empty range
 * filters, then for each template in turn it drops empty columns, extracts one string list per
 * column, broadcasts single values, expands multi-column blocks, removes blank or invalid rows,
 * numbers incremental columns, converts strings to typed values and packs the rows into a
 * QueryResult. All steps share a column-major List<List<string>> whose index i matches
 * query.Columns[i] and fieldTypes[i], and each step mutates it in place, so the call order
 * matters. Step failures come back as a string, with null meaning success, while per-row parse
 * problems go into a TransactionLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL.AtlasType;

namespace RalsaZo.Atlas.CommonClient.AddIn.Upload
{
    /// <summary>
    /// Holds only the host as instance state, so one instance processes every template of an
    /// upload; the static members are shared by all instances.
    /// </summary>
    public class UploadDataConsolidation
    {
        /// <summary>
        /// Supplies the reference resolver, entity and enum lookups, and the named-range comparison
        /// used by the methods below.
        /// </summary>
        private readonly IUploadDataConsolidationAddInHost _host;
        public const string STR_NO_DATA_ERROR = "No data to upload.";
        private static string STR_RECORDS = "Records";
        /// <summary>
        /// Marks an upload value as a reference to a named control rather than a literal; "=Sales"
        /// resolves the control named "Sales".
        /// </summary>
        public static string CRITERIA_PREFIX = "=";
        private const string INVALID_ENUM_ERROR_MSG = "{0} is an invalid Enum";
        private const string FAILED_TO_PARSE_ERROR_MSG = "Failed to parse {0}";
        /// <summary>
        /// Not read-only: the constructor overwrites it, and GetInconsistentDataErrorMessage reads
        /// it as the message heading.
        /// </summary>
        private static string INCONSISTENT_DATA_ERROR_MSG = "The number of data selected is inconsistent.";
        private const string STR_NO_TEMPLATES_ERROR = "No templates to upload";

        public UploadDataConsolidation(IUploadDataConsolidationAddInHost host)
        {
            this._host = host;
            // Assigns a static field, so creating any instance changes the heading for every
            // instance, including ones already created.
            UploadDataConsolidation.INCONSISTENT_DATA_ERROR_MSG = "Inconsistent data";
        }

        /// <summary>
        /// Appends one field type and one string list per column, in column order, to the caller's
        /// lists; callers pass them empty so the indexes line up with query.Columns. It returns an
        /// error text for the first unresolved control, or null. After extraction it splits a
        /// paired positive/negative number-sequence column by sign when both columns read from the
        /// same named range.
        /// </summary>
        private string ExtractFieldTypesAndResolveFilter(UploadTemplate query, List<string> fieldTypes, List<List<string>> stringValues)
        {
            // str ends up holding the PositiveFieldKey and empty the NegativeFieldKey of the last
            // NumberSequence field seen.
            string str = string.Empty;
            string empty = string.Empty;
            // Maps each field key to its effective value: the parent default, else the child
            // default, else the column's UploadValue. It is used only for the named-range check
            // after the loop.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (UploadColumn upload in query.Columns)
            {
                FieldOutputField field = GetUploadField(upload);
                // True for Date, DateTime and Time fields; passed to the control resolver together
                // with the control name.
                bool flag = (field.Type.Equals("Date") || field.Type.Equals("DateTime") || field.Type.Equals("Time"));
                fieldTypes.Add(field.Type);
                string defaultValueFromParent = null;
                if (field.Attributes.ContainsKey("DefaultValueFromParent"))
                {
                    defaultValueFromParent = field.Attributes["DefaultValueFromParent"];
                }
                else if (field.Attributes.ContainsKey("DefaultValueFromChild"))
                {
                    defaultValueFromParent = field.Attributes["DefaultValueFromChild"];
                }
                else
                {
                    defaultValueFromParent = upload.UploadValue;
                }
                // Null becomes empty, so the StartsWith calls in the named-range check never see
                // null.
                dictionary[field.Key] = defaultValueFromParent ?? string.Empty;
                // A column without an UploadValue gets one empty entry, which
                // PopulateAdditionalData later copies to every record.
                if (!(upload.UploadValue != null))
                {
                    stringValues.Add(new List<string>(new string[]
                    {
                        string.Empty
                    }));
                }
                else
                {
                    string[] nameField;
                    if (upload.UploadValue.StartsWith(UploadDataConsolidation.CRITERIA_PREFIX))
                    {
                        // Drops the one-character prefix, so "=Sales" yields "Sales".
                        string controlName = upload.UploadValue.Substring(1);
                        ResolveControlParameter parameters = new ResolveControlParameter(controlName, false, flag, false);
                        ResolveControlResult controlValues = this._host.GetReferenceResolver().GetControlValues(parameters);
                        if (!controlValues.IsResolved)
                        {
                            // Returns straight away, leaving fieldTypes and stringValues partly
                            // filled for the columns already processed.
                            return string.Format("Named control '{0}' does not exist", controlName);
                        }
                        // One entry per control value, with null values turned into empty strings;
                        // this count becomes the column's record count.
                        nameField = ((IEnumerable<object>)controlValues.Values).Select(obj => (obj ?? string.Empty).ToString()).ToArray();
                        if (nameField == null)
                        {
                            return string.Format("Named control '{0}' does not exist", controlName);
                        }
                    }
                    else
                    {
                        // A literal value becomes a single entry, later broadcast to all records.
                        nameField = new string[]
                        {
                            upload.UploadValue
                        };
                    }
                    stringValues.Add(new List<string>(nameField));
                }
                string value;
                // bool.Parse throws unless the attribute reads "True" or "False"
                // (case-insensitive), and both key attributes must exist or the indexer throws
                // KeyNotFoundException.
                if (field.Attributes.TryGetValue("NumberSequence", out value) && bool.Parse(value))
                {
                    str = field.Attributes["PositiveFieldKey"];
                    empty = field.Attributes["NegativeFieldKey"];
                }
            }
            bool namedRange = false;
            // The split runs only when both keys were found, both fields are columns of this
            // template, and both effective values are control references.
            if (!string.IsNullOrEmpty(str) && !string.IsNullOrEmpty(empty) && dictionary.ContainsKey(str) && dictionary.ContainsKey(empty) && dictionary[str].StartsWith(UploadDataConsolidation.CRITERIA_PREFIX) && dictionary[empty].StartsWith(UploadDataConsolidation.CRITERIA_PREFIX))
            {
                // The host decides whether the two references point at the same named range; only
                // then are the values split.
                namedRange = this._host.IsSameNamedRange(dictionary[str], dictionary[empty]);
            }
            if (namedRange)
            {
                // Positive column: entries starting with "-" are blanked and all others are kept,
                // so ["5","-3",""] becomes ["5","",""].
                if (!string.IsNullOrEmpty(str))
                {
                    List<int> list = new List<int>();
                    for (int i = 0; i < query.Columns.Count; i++)
                    {
                        UploadColumn upload = query.Columns[i];
                        if (GetUploadField(upload).Key.Equals(str))
                        {
                            if (upload.IsNumColumnsSet)
                            {
                                // A multi-column field is assumed to occupy NumColumns consecutive
                                // lists starting at i; with NumColumns 3 this gives i, i+1 and
                                // i+2.
                                list.AddRange(Enumerable.Range(i, upload.NumColumns));
                                break;
                            }
                            list.Add(i);
                            // Only the first column with the matching key is used.
                            break;
                        }
                    }
                    if (list.Any<int>())
                    {
                        foreach (int index in list)
                        {
                            List<string> list2 = stringValues[index];
                            for (int j = 0; j < list2.Count; j++)
                            {
                                string text = list2[j];
                                if (!string.IsNullOrEmpty(text) && text.StartsWith("-"))
                                {
                                    list2[j] = string.Empty;
                                }
                            }
                        }
                    }
                }
                // Negative column: "-3" becomes "3", non-negative entries are blanked and empty
                // entries stay empty, so ["5","-3",""] becomes ["","3",""]. Together with the
                // positive pass, each record keeps its amount in exactly one of the two columns.
                if (!string.IsNullOrEmpty(empty))
                {
                    List<int> list = new List<int>();
                    for (int i = 0; i < query.Columns.Count; i++)
                    {
                        UploadColumn upload = query.Columns[i];
                        if (GetUploadField(upload).Key.Equals(empty))
                        {
                            if (upload.IsNumColumnsSet)
                            {
                                list.AddRange(Enumerable.Range(i, upload.NumColumns));
                                break;
                            }
                            list.Add(i);
                            break;
                        }
                    }
                    if (list.Any<int>())
                    {
                        foreach (int index2 in list)
                        {
                            List<string> list3 = stringValues[index2];
                            for (int k = 0; k < list3.Count; k++)
                            {
                                string text2 = list3[k];
                                if (!string.IsNullOrEmpty(text2))
                                {
                                    if (text2.StartsWith("-"))
                                    {
                                        string text3 = text2.Substring(1);
                                        list3[k] = text3;
                                    }
                                    else
                                    {
                                        list3[k] = string.Empty;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Null means extraction succeeded.
            return null;
        }

        /// <summary>
        /// Flattens the range fields of all server queries in the master query into one list, in
        /// query order.
        /// </summary>
        private static List<FieldString> GetRangeFields(MasterQuery masterQuery)
        {
            return (from server in masterQuery.ServerQueries
                    from field in server.GetRangeFields()
                    select field).ToList<FieldString>();
        }

        /// <summary>
        /// Every column access in this class goes through here, so a column without a Field fails
        /// with an exception instead of a null dereference further on.
        /// </summary>
        private FieldOutputField GetUploadField(UploadColumn col)
        {
            FieldOutputField field = col.Field;
            if(field == null)
            {
                throw new Exception("UploadColumn's Field property was null. This property must always be set.");
            }
            return field;
        }

        /// <summary>
        /// Expands each single-entry column to the record count, which is the length of the longest
        /// column. For lengths [1,3,3] the first column becomes three copies of its value. A column
        /// of any other length that differs from the record count, including an empty one, produces
        /// the inconsistency message. The loop still continues, so later single-entry columns are
        /// expanded anyway, and the message is rebuilt on each mismatch, showing the counts at that
        /// moment.
        /// </summary>
        public string PopulateAdditionalData(List<List<string>> stringValues, UploadTemplate query)
        {
            string message = null;
            int recordCount = GetRecordCount(stringValues);
            for (int i = 0; i < stringValues.Count; i++)
            {
                List<string> values = stringValues[i];
                if (values.Count == 1)
                {
                    string dataValue = values[0];
                    // Starts at 1 because the original entry already fills record 0.
                    for (int j = 1; j < recordCount; j++)
                    {
                        values.Add(dataValue);
                    }
                }
                else if (values.Count != recordCount)
                {
                    // Does not stop the loop; the last mismatch decides the returned text.
                    message = GetInconsistentDataErrorMessage(stringValues,query);
                }
            }
            return message;
        }

        /// <summary>
        /// Renumbers every column marked Incremental and stops at the first column whose length
        /// cannot be reconciled. The record count is computed from the current lengths, so it
        /// reflects rows already removed by RemoveEmptyRowsAndEmptyMandatoryColumn.
        /// </summary>
        public string ProcessIncrementalColumns(List<List<string>> stringValues, UploadTemplate query)
        {
            string message = null;
            int recordCount = GetRecordCount(stringValues);
            for (int i = 0; i < stringValues.Count; i++)
            {
                List<string> values = stringValues[i];
                if (IsColumnIncremental(i, query))
                {
                    if (!PopulateIncrementalColumn(recordCount, values))
                    {
                        message = GetInconsistentDataErrorMessage(stringValues, query);
                        break;
                    }
                }
            }
            return message;
        }

        /// <summary>
        /// Returns the longest column length, or 0 when there are no columns.
        /// </summary>
        private int GetRecordCount(List<List<string>> stringValues)
        {
            int maxRecordCount = 0;
            foreach (List<string> values in stringValues)
            {
                int count = values.Count;
                if (count > maxRecordCount)
                {
                    maxRecordCount = count;
                }
            }
            return maxRecordCount;
        }

        /// <summary>
        /// Trims trailing empty entries, then fills the column with consecutive integers. With no
        /// entries left it seeds "1". With one entry, that entry is the start value (or 1 if it is
        /// not an integer) and numbers are appended up to recordCount. With exactly recordCount
        /// entries, the first is kept and the rest are overwritten. Any other length returns false.
        /// Example: ["10","",""] with recordCount 3 trims to ["10"] and becomes ["10","11","12"]. A
        /// non-numeric first entry such as "a" stays as it is, and the following entries become
        /// "2","3".
        /// </summary>
        private bool PopulateIncrementalColumn(int recordCount, List<string> valueList)
        {
            // The backward scan stops at the last non-empty entry; index then marks the start of
            // the trailing empty run, or stays -1 when the last entry is non-empty.
            int index = -1;
            for (int i = valueList.Count - 1; i >= 0; i--)
            {
                if (!string.IsNullOrEmpty(valueList[i]))
                {
                    break;
                }
                index = i;
            }
            if (index >= 0)
            {
                valueList.RemoveRange(index, valueList.Count - index);
            }
            bool validReturn = true;
            if (valueList.Count == 0)
            {
                valueList.Add("1");
            }
            if (valueList.Count == 1)
            {
                int val;
                if (!int.TryParse(valueList[0], out val))
                {
                    val = 1;
                }
                for (int i = 1; i < recordCount; i++)
                {
                    val++;
                    valueList.Add(val.ToString());
                }
            }
            else if (valueList.Count == recordCount)
            {
                int val;
                if (!int.TryParse(valueList[0], out val))
                {
                    val = 1;
                }
                for (int i = 1; i < recordCount; i++)
                {
                    val++;
                    valueList[i] = val.ToString();
                }
            }
            else
            {
                // For example, 2 entries against 4 records cannot be numbered unambiguously, so
                // the caller reports inconsistent data.
                validReturn = false;
            }
            return validReturn;
        }

        /// <summary>
        /// Returns false for a null template or an index past the last column, so an extra string
        /// list is never numbered.
        /// </summary>
        private bool IsColumnIncremental(int columnIndex, UploadTemplate query)
        {
            bool isIncremental = false;
            if (query != null)
            {
                List<UploadColumn> columns = query.Columns;
                if (columnIndex < columns.Count)
                {
                    isIncremental = columns[columnIndex].Incremental;
                }
            }
            return isIncremental;
        }

        /// <summary>
        /// Walks fieldTypes, stringValues and outputFields in parallel by index and appends one
        /// typed list per column to actualValues. Blank entries become null (0 for Time).
        /// Unparsable entries keep their raw string and log an error against their row index. Any
        /// exception is caught and its full text returned, leaving actualValues partly filled. A
        /// missing Enum entity sets the result but does not stop the loop, so later columns are
        /// still converted.
        /// </summary>
        public string ConvertToValueTypes(string connectionName, List<string> fieldTypes, List<List<string>> stringValues, List<List<object>> actualValues, List<FieldOutputField> outputFields, TransactionLog log)
        {
            string str3;
            string result = null;
            try
            {
                int index = 0;
                foreach (string str in fieldTypes)
                {
                    int num3;
                    List<object> list = new List<object>();
                    switch (str)
                    {
                        // Time: a blank entry becomes 0, not null. A numeric string is read as an
                        // OLE Automation date, so "0.5" is half a day, noon. Other text goes to
                        // the Time string constructor, and any exception it raises is caught by
                        // the outer handler. The stored value is the int from Time's explicit
                        // conversion.
                        case "Time":
                            {
                                num3 = 0;
                                foreach (string str2 in stringValues[index])
                                {
                                    Time time;
                                    if (str2.Trim().Equals(string.Empty))
                                    {
                                        list.Add(0);
                                    }
                                    else
                                    {
                                        if (double.TryParse(str2, out var result20))
                                        {
                                            time = new Time(DateTime.FromOADate(result20));
                                        }
                                        else
                                        {
                                            time = new Time(str2);
                                        }
                                        list.Add((int)time);
                                    }
                                    num3++;
                                }
                                break;
                            }
                        case "Date":
                        case "DateTime":
                            {
                                num3 = 0;
                                foreach (string value in stringValues[index])
                                {
                                    string input = value.Trim();
                                    if (input.Equals(string.Empty))
                                    {
                                        list.Add(null);
                                    }
                                    else
                                    {
                                        // Parses with the current culture. DateTime values are
                                        // marked Local and shifted to UTC, so 09:00 local in a
                                        // UTC+2 zone is stored as 07:00 UTC. Date values are
                                        // marked Utc, so ToUniversalTime leaves the clock time and
                                        // the day unchanged.
                                        if (DateTime.TryParse(input, out DateTime result8))
                                        {
                                            if (str.Equals("DateTime"))
                                            {
                                                result8 = DateTime.SpecifyKind(result8, DateTimeKind.Local);
                                            }
                                            else
                                            {
                                                result8 = DateTime.SpecifyKind(result8, DateTimeKind.Utc);
                                            }
                                            list.Add(result8.ToUniversalTime());
                                        }
                                        else
                                        {
                                            list.Add(value);
                                            log.AddErrorMessage(num3, string.Format(FAILED_TO_PARSE_ERROR_MSG, value));
                                        }
                                    }
                                    num3++;
                                }
                                break;
                            }
                        // The field type picks the parser, so a value out of range for it, such as
                        // "70000" for Int16, fails parsing and is logged as an error rather than
                        // wrapping.
                        case "Integer":
                        case "Int16":
                        case "Int64":
                            {
                                num3 = 0;
                                foreach (string value in stringValues[index])
                                {
                                    string input = value.Trim();
                                    if (input.Equals(string.Empty))
                                    {
                                        list.Add(null);
                                    }
                                    else if (str == "Integer" && int.TryParse(input, out int i64))
                                    {
                                        list.Add(i64);
                                    }
                                    else if (str == "Int16" && short.TryParse(input, out short i32))
                                    {
                                        list.Add(i32);
                                    }
                                    else if (str == "Int64" && long.TryParse(input, out long i16))
                                    {
                                        list.Add(i16);
                                    }
                                    else
                                    {
                                        list.Add(value);
                                        log.AddErrorMessage(num3, string.Format(FAILED_TO_PARSE_ERROR_MSG, value));
                                    }
                                    num3++;
                                }
                                break;
                            }
                        case "Real":
                            {
                                num3 = 0;
                                foreach (string value in stringValues[index])
                                {
                                    // Here a null entry counts as blank; parsing uses the current
                                    // culture.
                                    string input = value?.Trim() ?? string.Empty;
                                    if (input.Equals(string.Empty))
                                    {
                                        list.Add(null);
                                    }
                                    else if (double.TryParse(input, out double result9))
                                    {
                                        list.Add(result9);
                                    }
                                    else
                                    {
                                        list.Add(value);
                                        log.AddErrorMessage(num3, string.Format(FAILED_TO_PARSE_ERROR_MSG, value));
                                    }
                                    num3++;
                                }
                                break;
                            }
                        // Looks up the entity by the field's DsName and its field by Name, then
                        // has the host map the whole column through the field's EnumType
                        // attribute. -1 marks an unresolved value. The positional lookup into
                        // stringValues assumes one result per input string, in the same order.
                        case "Enum":
                            {
                                FieldOutputField field = outputFields[index];
                                Entity entity = this._host.EntityByName(connectionName, field.DsName);
                                if (entity == null)
                                {
                                    // The loop keeps going and an empty list is still added for
                                    // this column, so actualValues stays aligned with fieldTypes.
                                    result = string.Format("{0} does not exist", field.DsName);
                                }
                                else
                                {
                                    EntityField field2 = entity.Fields[field.Name];
                                    List<int> list3 = new List<int>(this._host.ResolveEnum(connectionName, stringValues[index], field2.Attributes["EnumType"]));
                                    num3 = 0;
                                    foreach (int num2 in list3)
                                    {
                                        if (num2 != -1)
                                        {
                                            list.Add(num2);
                                        }
                                        else
                                        {
                                            string str4 = stringValues[index][num3].Trim();
                                            // An unresolved blank entry becomes null; any other
                                            // unresolved text is kept and logged as an invalid
                                            // enum for its row.
                                            if (str4.Equals(string.Empty))
                                            {
                                                list.Add(null);
                                            }
                                            else
                                            {
                                                list.Add(str4);
                                                log.AddErrorMessage(num3, string.Format(INVALID_ENUM_ERROR_MSG, str4));
                                            }
                                        }
                                        num3++;
                                    }
                                }
                                break;
                            }
                        // Any other type is stored as trimmed text, with blanks becoming null.
                        default:
                            {
                                foreach (string value in stringValues[index])
                                {
                                    string str5 = value.Trim();
                                    if (str5.Equals(string.Empty))
                                    {
                                        list.Add(null);
                                    }
                                    else
                                    {
                                        list.Add(str5);
                                    }
                                }
                                break;
                            }
                    }
                    // actualValues[index] therefore always corresponds to column index.
                    actualValues.Add(list);
                    index++;
                }
            }
            catch (Exception exception1)
            {
                str3 = exception1.ToString();
                result = str3;
            }
            return result;
        }

        /// <summary>
        /// Folds a multi-column block into extra records. The first MultiColumn column with
        /// NumColumns set is the base, and the later MultiColumn columns without NumColumns are its
        /// extras. For each extra, the extra's values are appended to the base column and every
        /// ordinary column gets another copy of its values, with the start-date column shifted one
        /// period further each time. Example: NumColumns 3, base B, extras C and D, ordinary A, 2
        /// rows: A becomes [a1,a2,a1,a2,a1,a2] and B becomes [b1,b2,c1,c2,d1,d2]; C and D are then
        /// removed from the lists, the types and the template.
        /// </summary>
        public void ProcessMultiColumns(UploadTemplate query, List<List<string>> stringValues, List<string> fieldTypes)
        {
            // Maps the index of each MultiColumn column to the index of its base; a base maps to
            // itself.
            Dictionary<int, int> allocIndexDict = new Dictionary<int, int>();
            int noOfColumns = 0;
            int index = 0;
            DateTime dt;
            string startDateFieldKey = null;
            // Defaults of one day apply when no base names a start-date field.
            MultiColumnPeriod multiColumnPeriod = MultiColumnPeriod.Day;
            int intPeriodCount = 1;
            List<int> indexWithoutNumColumns = new List<int>();
            List<UploadColumn> columnsWithoutNumColumns = new List<UploadColumn>();
            int baseIndex = 0;
            List<UploadColumn> columns = query.Columns;
            foreach (UploadColumn column in columns)
            {
                if (column.MultiColumn)
                {
                    if (column.IsNumColumnsSet)
                    {
                        // If several bases exist, the last one's NumColumns and period settings
                        // win.
                        noOfColumns = column.NumColumns;
                        string arg = column.StartDateFieldKey;
                        if (!string.IsNullOrEmpty(arg))
                        {
                            startDateFieldKey = arg;
                            multiColumnPeriod = column.Period;
                            intPeriodCount = column.PeriodCount;
                        }
                        baseIndex = index;
                    }
                    else
                    {
                        indexWithoutNumColumns.Add(index);
                        columnsWithoutNumColumns.Add(column);
                    }
                    allocIndexDict.Add(index, baseIndex);
                }
                index++;
            }
            int startDateIndex = 0;
            if (startDateFieldKey != null)
            {
                index = 0;
                foreach (var column in columns)
                {
                    if (GetUploadField(column).Key.Equals(startDateFieldKey))
                    {
                        startDateIndex = index;
                    }
                    index++;
                }
            }
            // Number of records the extras add, (NumColumns − 1) × current rows; for 3 columns and
            // 2 rows, 4. It caps how much each ordinary column grows. It relies on column 0
            // already holding the full record count, which PopulateAdditionalData ensures.
            int newRecordCount = noOfColumns * stringValues[0].Count - stringValues[0].Count;
            Dictionary<int, List<string>> dictNewData = new Dictionary<int, List<string>>();
            List<List<string>> cloneSourceData = new List<List<string>>();
            int count = 0;
            var baseIndexKeys = allocIndexDict.Keys;
            foreach (int allocIndex in baseIndexKeys)
            {
                // Skips base entries; only extras trigger a round of copying.
                if (allocIndex != allocIndexDict[allocIndex])
                {
                    index = 0;
                    foreach (List<string> valueList in stringValues)
                    {
                        List<string> data;
                        if (!allocIndexDict.ContainsKey(index))
                        {
                            if (!dictNewData.ContainsKey(index))
                            {
                                dictNewData.Add(index, new List<string>());
                            }
                            // The cap stops ordinary columns from growing past the added record
                            // count.
                            if (dictNewData[index].Count < newRecordCount)
                            {
                                if (startDateFieldKey != null && index == startDateIndex)
                                {
                                    // count rises once per extra column, so the k-th copy is
                                    // shifted by k periods: with Month and PeriodCount 2, the
                                    // first copy is 2 months later and the second 4. Every row in
                                    // a copy gets the same date, derived from row 0.
                                    // DateTime.Parse throws on unparsable text, and this method
                                    // does not catch it.
                                    count++;
                                    dt = DateTime.Parse(valueList[0]);
                                    switch (multiColumnPeriod)
                                    {
                                        case MultiColumnPeriod.Day:
                                            dt = dt.AddDays((double)(count * intPeriodCount));
                                            break;
                                        case MultiColumnPeriod.Week:
                                            dt = dt.AddDays((double)(count * 7 * intPeriodCount));
                                            break;
                                        case MultiColumnPeriod.Month:
                                            dt = dt.AddMonths(count * intPeriodCount);
                                            break;
                                        case MultiColumnPeriod.Year:
                                            dt = dt.AddYears(count * intPeriodCount);
                                            break;
                                        case MultiColumnPeriod.Quarter:
                                            dt = dt.AddMonths(count * 3 * intPeriodCount);
                                            break;
                                        default:
                                            break;
                                    }
                                    List<string> newValueList = new List<string>();
                                    for (int i = 0; i < valueList.Count; i++)
                                    {
                                        // Written with the current culture's default format, which
                                        // ConvertToValueTypes later reads back with
                                        // DateTime.TryParse.
                                        newValueList.Add(dt.ToString());
                                    }
                                    data = newValueList;
                                }
                                else
                                {
                                    data = new List<string>(valueList);
                                }
                                dictNewData[index].AddRange(data);
                            }
                        }
                        else if (allocIndex == index)
                        {
                            // The extra's values go to its base, and the list itself is recorded
                            // so it can be removed by reference afterwards.
                            data = new List<string>(valueList);
                            if (!dictNewData.ContainsKey(allocIndexDict[allocIndex]))
                            {
                                dictNewData.Add(allocIndexDict[allocIndex], new List<string>());
                            }
                            dictNewData[allocIndexDict[allocIndex]].AddRange(data);
                            cloneSourceData.Add(valueList);
                        }
                        index++;
                    }
                }
            }
            // Appending only after the loop keeps column lengths fixed during iteration, and the
            // keys are still the original indexes because nothing has been removed yet.
            foreach (KeyValuePair<int, List<string>> valueKeyPair in dictNewData)
            {
                stringValues[valueKeyPair.Key].AddRange(valueKeyPair.Value);
            }
            // Removal is by reference, which takes out exactly the extra lists and shifts the
            // later columns down.
            foreach (List<string> values in cloneSourceData)
            {
                stringValues.Remove(values);
            }
            // The indexes were collected in ascending order, so removing from the end keeps the
            // remaining indexes valid.
            for (int i = indexWithoutNumColumns.Count - 1; i >= 0; i--)
            {
                fieldTypes.RemoveAt(indexWithoutNumColumns[i]);
            }
            // Removing the template columns keeps query.Columns aligned with stringValues and
            // fieldTypes for the later steps.
            foreach (UploadColumn uploadColumn4 in columnsWithoutNumColumns)
            {
                query.RemoveUploadColumn(uploadColumn4);
            }
        }

        /// <summary>
        /// Drops columns with no effective value that are visible, not unique, not mandatory, not
        /// calculated and not incremental. Their field is also taken out of the data source's
        /// output fields when its Value is null, empty or not a string. Visible defaults to true
        /// and UniqueField to false, and bool.Parse throws if either attribute holds other text.
        /// </summary>
        private void RemoveEmptyColumns(UploadTemplate query)
        {
            List<UploadColumn> list = new List<UploadColumn>();
            foreach (UploadColumn uploadColumn in query.Columns)
            {
                string uploadValue3;
                FieldOutputField uploadField = this.GetUploadField(uploadColumn);
                // A failed TryGetValue leaves the value null, so these conditions test only
                // whether the attribute exists. The effective value is the parent default if that
                // attribute exists (even empty), else the child default if it exists, else the
                // column's UploadValue.
                if (!uploadField.Attributes.TryGetValue("DefaultValueFromParent", out uploadValue3) && string.IsNullOrEmpty(uploadValue3))
                {
                    if (!uploadField.Attributes.TryGetValue("DefaultValueFromChild", out uploadValue3) && string.IsNullOrEmpty(uploadValue3))
                    {
                        uploadValue3 = uploadColumn.UploadValue;
                    }
                }
                if (!uploadField.Attributes.TryGetValue("Visible", out string text))
                {
                    text = true.ToString();
                }
                if (!uploadField.Attributes.TryGetValue("UniqueField", out string attributeValue))
                {
                    attributeValue = false.ToString();
                }
                bool isMandatory = uploadColumn.IsMandatory;
                bool isCalculation = uploadColumn.IsCalculation;
                bool flag = string.IsNullOrEmpty(uploadValue3);
                bool flag2 = !bool.Parse(text);
                bool flag3 = bool.Parse(attributeValue);
                bool incremental = uploadColumn.Incremental;
                // Example: an optional, visible column with no value and no defaults is removed;
                // the same column marked Incremental is kept so it can be numbered.
                if (flag && !flag2 && !flag3 && !isMandatory && !isCalculation && !incremental)
                {
                    list.Add(uploadColumn);
                }
            }
            // Removal happens after the scan so query.Columns is not changed while it is being
            // enumerated.
            foreach (UploadColumn uploadColumn2 in list)
            {
                query.RemoveUploadColumn(uploadColumn2);
                FieldOutputField uploadField2 = this.GetUploadField(uploadColumn2);
                DataSource dataSource = query.Query.GetDataSource(uploadField2.DataSourceKey);
                FieldOutputField fieldOutputField;
                if (dataSource.OutputFields.TryGetValue(uploadField2.Key, out fieldOutputField) && string.IsNullOrEmpty(fieldOutputField.Value as string))
                {
                    dataSource.OutputFields.Remove(uploadField2.Key);
                }
            }
        }

        /// <summary>
        /// Uses column 0's length as the row count, so stringValues must not be empty. A row is
        /// dropped when every cell is blank, when a mandatory column without a non-empty parent or
        /// child default is blank (logging one warning for it), or when every skip-zero column
        /// holds zero or blank. Rows are removed from every column at once, keeping the columns
        /// aligned.
        /// </summary>
        public void RemoveEmptyRowsAndEmptyMandatoryColumn(List<List<string>> stringValues, List<string> fieldTypes, UploadTemplate query, TransactionLog log)
        {
            List<int> rowsToRemove = new List<int>();
            for (int i = 0; i < stringValues[0].Count; i++)
            {
                bool isBlankRow = true;
                using (List<List<string>>.Enumerator columnEnumerator = stringValues.GetEnumerator())
                {
                    while (columnEnumerator.MoveNext())
                    {
                        List<string> columnValues = columnEnumerator.Current;
                        // Checks the length because a column may be shorter than column 0; the
                        // mandatory check below indexes without this check.
                        if (columnValues.Count > i && !string.IsNullOrEmpty(columnValues[i]))
                        {
                            isBlankRow = false;
                            break;
                        }
                    }
                }
                if (isBlankRow)
                {
                    rowsToRemove.Add(i);
                }
                else
                {
                    // Rebuilt for each non-blank row, although it does not depend on the row.
                    List<bool> mandatoryColumns = new List<bool>();
                    List<UploadColumn> columns = query.Columns;
                    foreach (UploadColumn upload in columns)
                    {
                        bool isMandatory = false;
                        FieldOutputField field = this.GetUploadField(upload);
                        // A non-empty parent or child default supplies the value elsewhere, so
                        // such a column is never treated as mandatory here.
                        if (!field.Attributes.ContainsKey("DefaultValueFromParent") || string.IsNullOrEmpty(field.Attributes["DefaultValueFromParent"]))
                        {
                            if (!field.Attributes.ContainsKey("DefaultValueFromChild") || string.IsNullOrEmpty(field.Attributes["DefaultValueFromChild"]))
                            {
                                isMandatory = upload.IsMandatory;
                            }
                        }
                        mandatoryColumns.Add(isMandatory);
                    }
                    bool isMandatoryBlank = false;
                    int j = 0;
                    foreach (List<string> values in stringValues)
                    {
                        if (string.IsNullOrEmpty(values[i]) && mandatoryColumns[j])
                        {
                            isMandatoryBlank = true;
                            // Without a log the row is just dropped; with one, a warning at row
                            // index -1 names the first blank mandatory column of that row.
                            if (log == null)
                            {
                                break;
                            }
                            string fieldText = string.Empty;
                            if (j < columns.Count)
                            {
                                FieldOutputField field2 = this.GetUploadField(columns[j]);
                                string fieldKey = columns[j].FieldKey;
                                // Shows the field's Name followed by the column's FieldKey in
                                // parentheses.
                                fieldText = string.Format(": {0} ({1})", field2.Name, fieldKey);
                            }
                            log.AddWarningMessage(-1, "Mandatory fields must be filled in to proceed " + fieldText);
                            break;
                        }
                        j++;
                    }
                    if (isMandatoryBlank)
                    {
                        rowsToRemove.Add(i);
                    }
                    else
                    {
                        List<int> skipZeroColumns = new List<int>();
                        j = 0;
                        using (List<UploadColumn>.Enumerator columnEnumerator = columns.GetEnumerator())
                        {
                            while (columnEnumerator.MoveNext())
                            {
                                UploadColumn skipZeroColumn = columnEnumerator.Current;
                                if (skipZeroColumn.IsSkipZero)
                                {
                                    skipZeroColumns.Add(j);
                                }
                                j++;
                            }
                        }
                        // The row goes only when every skip-zero column counts as zero. For
                        // numeric types an empty or unparsable cell counts as zero; for other
                        // types only an empty cell does. Real "0.0" with Integer "" is dropped,
                        // while Real "0.5" keeps the row.
                        if (skipZeroColumns.Count > 0)
                        {
                            bool isAllZero = true;
                            foreach (int index in skipZeroColumns)
                            {
                                string cellValue = stringValues[index][i];
                                if (fieldTypes[index].Equals("Int64") || fieldTypes[index].Equals("Integer") || fieldTypes[index].Equals("Int16") || fieldTypes[index].Equals("Real"))
                                {
                                    switch (fieldTypes[index])
                                    {
                                        case "Int16":
                                            short shortValue;
                                            if (short.TryParse(cellValue, out shortValue) && !shortValue.Equals((short)0))
                                            {
                                                isAllZero = false;
                                            }
                                            break;
                                        case "Int64":
                                            long longValue;
                                            if (long.TryParse(cellValue, out longValue) && !longValue.Equals(0L))
                                            {
                                                isAllZero = false;
                                            }
                                            break;
                                        case "Integer":
                                            int intValue;
                                            if (int.TryParse(cellValue, out intValue) && !intValue.Equals(0))
                                            {
                                                isAllZero = false;
                                            }
                                            break;
                                        case "Real":
                                            double doubleValue;
                                            if (double.TryParse(cellValue, out doubleValue) && !doubleValue.Equals(0.0))
                                            {
                                                isAllZero = false;
                                            }
                                            break;
                                    }
                                }
                                else if (!string.IsNullOrEmpty(cellValue))
                                {
                                    isAllZero = false;
                                }
                                // The first non-zero cell settles that the row stays.
                                if (!isAllZero)
                                {
                                    break;
                                }
                            }
                            if (isAllZero)
                            {
                                rowsToRemove.Add(i);
                            }
                        }
                    }
                }
            }
            // Rows were collected in ascending order; removing the highest index first keeps the
            // lower indexes valid.
            rowsToRemove.Reverse();
            using (List<List<string>>.Enumerator columnEnumerator = stringValues.GetEnumerator())
            {
                while (columnEnumerator.MoveNext())
                {
                    List<string> columnValues = columnEnumerator.Current;
                    foreach (int rowIndex in rowsToRemove)
                    {
                        columnValues.RemoveAt(rowIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the heading followed by a blank line and one line per column: the field name
        /// left-aligned in 10 characters, the length of that column's list right-aligned in 15,
        /// then "Records". "#" stands in for a column that has no list. Without a template only the
        /// heading is returned.
        /// </summary>
        public string GetInconsistentDataErrorMessage(List<List<string>> data, UploadTemplate query)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(UploadDataConsolidation.INCONSISTENT_DATA_ERROR_MSG);
            if (query != null)
            {
                builder.AppendLine();
                builder.AppendLine();
                List<UploadColumn> columns = query.Columns;
                for (int i = 0; i < columns.Count; i++)
                {
                    UploadColumn uploadColumn = columns[i];
                    FieldOutputField uploadField = this.GetUploadField(uploadColumn);
                    string str = i < data.Count ? data[i].Count.ToString() : "#";
                    builder.AppendLine(string.Format("{0,-10} : {1,15} {2}", uploadField.Name, str, UploadDataConsolidation.STR_RECORDS));
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Checks every result collected so far and returns the no-data message for the first one
        /// with no records, or with a single record whose first column holds the placeholder text.
        /// An empty or null list yields the no-templates message, and null means everything passed.
        /// Because the caller passes its growing list after each template, earlier results are
        /// checked again each time.
        /// </summary>
        public string ValidateUploadTemplate(List<IQueryResult> dataList)
        {
            if (dataList == null || dataList.Count == 0)
            {
                return UploadDataConsolidation.STR_NO_TEMPLATES_ERROR; //if no templates to be uploaded
            }
            foreach (IQueryResult queryResult in dataList)
            {
                if (queryResult.Count() == 0)
                {
                    return UploadDataConsolidation.STR_NO_DATA_ERROR; //if no data(records) to be uploaded
                }
                if (queryResult.Count() == 1) //if there is 1 record in data, check if that data is the empty placeholder data
                {
                    // Moves the reader to the first record so its first column can be read.
                    queryResult.InitReader();
                    queryResult.Read();
                    object data = queryResult.GetValue(queryResult.ColumnNames.First());
                    if (data != null && data.Equals("No data(Atlas)"))
                    {
                        return UploadDataConsolidation.STR_NO_DATA_ERROR;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Runs in two passes. The first resolves references for every template's server query,
        /// stopping at the first one with missing references before any data work, and strips empty
        /// range filters. The second processes the templates in order while no error is set, adding
        /// a QueryResult to dataList and a log to logList for each success. If extraction fails,
        /// the error goes into a log that is not added to logList, and processing ends. Returns the
        /// first error, or null.
        /// </summary>
        public static string ResolveUploadTemplate(UploadQuery uploadquery, List<IQueryResult> dataList, List<TransactionLog> logList, IUploadDataConsolidationAddInHost host)
        {
            UploadDataConsolidation consolidator = new UploadDataConsolidation(host);
            string resultError = null;
            foreach (UploadTemplate template in uploadquery.UploadTemplates)
            {
                IServerQuery serverQuery = template.Query;
                ResolveQueryResult result = host.GetReferenceResolver().ResolveServerQuery(serverQuery, false);
                if (result.MissingReferences.Any<string>())
                {
                    resultError = result.GetError();
                    break;
                }
                // Filters are stripped only after that template resolved; templates handled before
                // a failing one keep their changes.
                RemoveEmptyFilters(serverQuery);
            }
            for (int i = 0; i < uploadquery.UploadTemplates.Count && resultError == null; i++)
            {
                TransactionLog log = new TransactionLog();
                UploadTemplate template = uploadquery.UploadTemplates[i];
                // Must run before extraction so the string lists and types line up with the
                // reduced column list.
                consolidator.RemoveEmptyColumns(template);
                List<string> fieldTypes = new List<string>();
                List<List<string>> stringValues = new List<List<string>>();
                resultError = consolidator.ExtractFieldTypesAndResolveFilter(template, fieldTypes, stringValues);
                if (!string.IsNullOrEmpty(resultError))
                {
                    log.AddErrorMessage(0, resultError);
                }
                else
                {
                    // Broadcasting comes before multi-column expansion because ProcessMultiColumns
                    // takes the record count from column 0.
                    resultError = consolidator.PopulateAdditionalData(stringValues, template);
                    List<List<object>> values = new List<List<object>>();
                    IServerQuery query = template.Query;
                    if (resultError == null)
                    {
                        if (template.HasMultiColumn())
                        {
                            consolidator.ProcessMultiColumns(template, stringValues, fieldTypes);
                        }
                        // Rows are removed before numbering, so incremental counters run
                        // consecutively over the rows that remain.
                        consolidator.RemoveEmptyRowsAndEmptyMandatoryColumn(stringValues, fieldTypes, template, log);
                        resultError = consolidator.ProcessIncrementalColumns(stringValues, template);
                        if (resultError == null)
                        {
                            // Built after multi-column removal, so each output field lines up with
                            // fieldTypes and stringValues by index.
                            List<FieldOutputField> outputFields = new List<FieldOutputField>();
                            foreach (UploadColumn uploadColumn2 in template.Columns)
                            {
                                outputFields.Add(uploadColumn2.Field);
                            }
                            resultError = consolidator.ConvertToValueTypes(query.DataConnection.Name, fieldTypes, stringValues, values, outputFields, log);
                        }
                    }
                    if (resultError == null)
                    {
                        // Row count comes from the first converted column, so the template needs
                        // at least one column. Next() starts each record, and values are added
                        // under each column's field key in column order.
                        QueryResult item = new QueryResult(query);
                        for (int j = 0; j < values[0].Count; j++)
                        {
                            item.Next();
                            int listIndex = 0;
                            foreach (UploadColumn uploadColumn3 in template.Columns)
                            {
                                item.Add(uploadColumn3.Field.Key, values[listIndex][j]);
                                listIndex++;
                            }
                        }
                        dataList.Add(item);
                        if (query.Attributes.ContainsKey(AtlasQueryAttributeName.MasterItemAsQueryResult))
                        {
                            bool.Parse(query.Attributes[AtlasQueryAttributeName.MasterItemAsQueryResult]);
                        }
                        logList.Add(log);
                    }
                    if (resultError == null)
                    {
                        // Validation covers the whole list, including results from earlier
                        // templates.
                        resultError = consolidator.ValidateUploadTemplate(dataList);
                    }
                }
            }
            return resultError;
        }

        /// <summary>
        /// Removes range filters whose value is null or converts to an empty string from every data
        /// source. It then passes a list to the primary data source's CleanDataSource, and removes
        /// from the query the data sources that end up in that list. A null query is left alone.
        /// </summary>
        private static void RemoveEmptyFilters(IServerQuery query)
        {
            if (query != null)
            {
                foreach (DataSource dataSource in new List<DataSource>(query.DataSourcesList))
                {
                    if (dataSource.RangeFields != null)
                    {
                        // Keys are gathered first and removed afterwards, because a dictionary
                        // cannot change while its Values are being enumerated.
                        List<string> list = new List<string>();
                        foreach (Field field in dataSource.RangeFields.Values)
                        {
                            if (field != null && string.IsNullOrEmpty((field.Value ?? string.Empty).ToString()))
                            {
                                list.Add(field.Key);
                            }
                        }
                        foreach (string key in list)
                        {
                            dataSource.RangeFields.Remove(key);
                        }
                    }
                }
                List<string> list2 = new List<string>();
                query.PrimaryDataSource.CleanDataSource(list2);
                query.RemoveDataSources(list2);
            }
        }
    }
}
