/*
 * Turns a filter value for one entity field into a comparison whose value is stored in a
 * caller-owned parameter dictionary. CriterionField reads the field's type, column name and DbType
 * from entity metadata and the filter's key. Each Criterion factory except Null passes the raw
 * value string through AddSelectFilterParameter, which rewrites date, datetime and time text into
 * the SQLiteUtility formats and stores it under the next generated name. The criterion keeps only
 * those parameter names, plus the DATE function name when a date-only value is compared against a
 * DateTime column. Names are built from the dictionary's count, so criteria that share one
 * dictionary get d0, d1 and so on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using RalsaZo.Atlas.Common.PCL.AtlasType;
using RalsaZo.Atlas.Common.SQLite;
using RalsaZo.Atlas.Common.Extensions;

namespace RalsaZo.Atlas.Common.Query
{
    /// <summary>
    /// Values are computed once in the constructor and then only read, so later changes to the
    /// metadata field are not reflected.
    /// </summary>
    public class CriterionField
    {
        public CriterionField(Metadata.EntityField entityField, PCL.Query.FieldString filterField)
        {
            FieldType = entityField.GetFieldType();
            EntityField = entityField;
            FieldKey = filterField.Key;
            DbFieldName = entityField.GetName();
            DataSourceKey = filterField.DataSourceKey;
            // Uses the same type-to-DbType mapping that AddSelectFilterParameter applies to
            // FieldType, so both see the same date, datetime or time category.
            DbType = SQLiteUtility.GetDbType(FieldType);
        }

        internal string FieldType { get; }
        public string FieldKey { get; }
        public Metadata.EntityField EntityField { get; }
        public string DbFieldName { get; }
        public string DataSourceKey { get; }
        public DbType DbType { get; }
    }

    public class Criterion
    {
        /// <summary>
        /// No factory sets this, so it is false unless the caller sets it after creation.
        /// </summary>
        public bool IsNegate { get; set; }
        public CriterionField Field { get; }
        public CompareOperation Compare { get; }
        /// <summary>
        /// The value factories set this to empty or DATE, while Null never assigns it, so a Null
        /// criterion leaves it null rather than empty.
        /// </summary>
        public string FieldFunction { get; private set; }
        /// <summary>
        /// Holds one name for single-value comparisons, two (min, then max) for Between, and none
        /// for Null.
        /// </summary>
        public List<string> ParameterNames { get; } = new List<string>();

        /// <summary>
        /// All parsing uses the current culture, so the same day-and-month text can be read
        /// differently under different locales.
        /// </summary>
        private static System.Globalization.CultureInfo Culture => CultureInfo.CurrentCulture;

        private Criterion(CriterionField field, CompareOperation compare, params string[] paramNames)
        {
            Field = field;
            Compare = compare;
            ParameterNames.AddRange(paramNames);
        }

        private static Criterion CreateCriterion(CriterionField criterionField, CompareOperation compare, params string[] paramNames)
        {
            return new Criterion(criterionField, compare, paramNames);
        }

        /// <summary>
        /// The name is "d" plus the current entry count, so with two entries already present the
        /// value is stored as "d2". A value that fails to parse is stored exactly as given.
        /// fieldFunction is empty unless a date-only value targets a DateTime column.
        /// </summary>
        private static string AddSelectFilterParameter(string fieldType, string filterValue, Dictionary<string, string> paramsList, out string fieldFunction)
        {
            fieldFunction = string.Empty;
            var param = $"d{paramsList.Count}";
            var dbType = SQLiteUtility.GetDbType(fieldType);
            if (dbType == DbType.Date)
            {
                if (DateTime.TryParse(filterValue, Culture, DateTimeStyles.None, out var filterDate))
                {
                    filterValue = SQLiteUtility.FormatDate(filterDate);
                }
            }
            else if (dbType == DbType.DateTime)
            {
                // Any space counts as a time part, so text with a space but no time still takes
                // this branch.
                if (DBHelper.ContainsTimeString(filterValue))
                {
                    if (DateTime.TryParse(filterValue, Culture, DateTimeStyles.None, out var filterDateTime))
                    {
                        filterValue = SQLiteUtility.FormatDateTime(filterDateTime);
                    }
                }
                else
                {
                    // DATE is set before parsing, so it applies even if the text then fails to
                    // parse and stays unchanged.
                    fieldFunction = DBHelper.Functions.DATE;
                    if (DateTime.TryParse(filterValue, Culture, DateTimeStyles.None, out var filterDate))
                    {
                        filterValue = SQLiteUtility.FormatDate(filterDate);
                    }
                }
            }
            else
            {
                if (dbType == DbType.Time)
                {
                    if (DateTime.TryParse(filterValue, Culture, DateTimeStyles.None, out var filterTime))
                    {
                        filterValue = SQLiteUtility.FormatTime(filterTime);
                    }
                }
            }
            // Dictionary.Add throws if the generated name is already a key.
            paramsList.Add(param, filterValue);
            return param;
        }

        public static Criterion Like(CriterionField field, string value , Dictionary<string, string> paramsList)
        {
            var paramName = AddSelectFilterParameter(field.FieldType, value, paramsList, out var fieldFunction);
            var criterion = CreateCriterion(field, CompareOperation.Like, paramName);
            criterion.FieldFunction = fieldFunction;
            return criterion;
        }

        public static Criterion Exact(CriterionField field, string value, Dictionary<string, string> paramsList)
        {
            var paramName = AddSelectFilterParameter(field.FieldType, value, paramsList, out var fieldFunction);
            var criterion = CreateCriterion(field, CompareOperation.Equals, paramName);
            criterion.FieldFunction = fieldFunction;
            return criterion;
        }

        /// <summary>
        /// Takes no value and no dictionary, so no parameter is created.
        /// </summary>
        public static Criterion Null(CriterionField field)
        {
            return CreateCriterion(field, CompareOperation.Null);
        }

        public static Criterion GreaterThan(CriterionField field, string value, Dictionary<string, string> paramsList)
        {
            var paramName = AddSelectFilterParameter(field.FieldType, value, paramsList, out var fieldFunction);
            var criterion = CreateCriterion(field, CompareOperation.GreaterThan, paramName);
            criterion.FieldFunction = fieldFunction;
            return criterion;
        }

        public static Criterion GreaterThanEqual(CriterionField field, string value, Dictionary<string, string> paramsList)
        {
            var paramName = AddSelectFilterParameter(field.FieldType, value, paramsList, out var fieldFunction);
            var criterion = CreateCriterion(field, CompareOperation.GreaterThanEqual, paramName);
            criterion.FieldFunction = fieldFunction;
            return criterion;
        }

        public static Criterion LessThan(CriterionField field, string value, Dictionary<string, string> paramsList)
        {
            var paramName = AddSelectFilterParameter(field.FieldType, value, paramsList, out var fieldFunction);
            var criterion = CreateCriterion(field, CompareOperation.LessThan, paramName);
            criterion.FieldFunction = fieldFunction;
            return criterion;
        }

        public static Criterion LessThanEqual(CriterionField field, string value, Dictionary<string, string> paramsList)
        {
            var paramName = AddSelectFilterParameter(field.FieldType, value, paramsList, out var fieldFunction);
            var criterion = CreateCriterion(field, CompareOperation.LessThanEqual, paramName);
            criterion.FieldFunction = fieldFunction;
            return criterion;
        }

        /// <summary>
        /// Both bounds share one field type, but a DateTime bound without a time part gets the DATE
        /// function. When only one bound has a time part, the full column value is compared, and a
        /// date-only max covers its whole day.
        /// </summary>
        public static Criterion Between(CriterionField field, string min, string max, Dictionary<string, string> paramsList)
        {
            var fieldType = field.FieldType;
            var minParamName = AddSelectFilterParameter(fieldType, min, paramsList, out var minFieldFunction);
            var maxParamName = AddSelectFilterParameter(fieldType, max, paramsList, out var fieldFunction);
            // The functions differ only when one bound has a time part and the other does not. For
            // example, a min with a time gets an empty function while a date-only max gets DATE,
            // which triggers the rewrite below.
            if (minFieldFunction != fieldFunction)
            {
                if (!string.IsNullOrEmpty(fieldFunction) && DateTime.TryParse(max, Culture, DateTimeStyles.None, out var maxDate))
                {
                    // Only a date-only max is widened here, to the last moment of its day at
                    // seven-digit precision, so that times within that day still fall inside the
                    // range. A date-only min keeps its date text.
                    paramsList[maxParamName] = SQLiteUtility.FormatDate(maxDate) + " 23:59:59.9999999";
                }
                // With the function cleared, the criterion compares the full column value against
                // both bounds.
                fieldFunction = string.Empty;
            }
            var criterion = CreateCriterion(field, CompareOperation.Between, minParamName, maxParamName);
            criterion.FieldFunction = fieldFunction;
            return criterion;
        }
    }
}
