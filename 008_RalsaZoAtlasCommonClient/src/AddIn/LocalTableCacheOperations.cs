/*
 * Infers a column's data type from sample cell values, makes column names valid, and builds local
 * entity metadata from a list of columns. Type inference takes two steps. CheckCellValueType is
 * called with ref flags that carry results from one cell to the next, and FallbackColumnDataType
 * then settles any column whose type is still unset. CreateEntityFromListObject takes
 * LocalTableColumn objects, and each one becomes a field of the new entity.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;


namespace RalsaZo.Atlas.CommonClient.AddIn
{
    public class LocalTableCacheOperations
    {
        /// <summary>
        /// Sets columnDataType from the cell's runtime type and returns whether a type is now
        /// known. Because the three arguments are ref, the caller can keep them across cells. A
        /// double or decimal only sets isNumber, and it sets "Real" only for a non-integer value.
        /// For example, 2.5 gives 2.5 % 1 = 0.5, so the type becomes "Real". For 3.0 or 0 the type
        /// is left as it was, and if it was still null the method returns false.
        /// </summary>
        public static bool CheckCellValueType(object cellValue, ref string columnDataType, ref bool isNumber, ref bool isLong)
        {
            if (cellValue is string)
            {
                columnDataType = "String";
            }
            else if (cellValue is int)
            {
                columnDataType = "Integer";
            }
            else if (cellValue is long)
            {
                columnDataType = "Int64";
            }
            else if (cellValue is double || cellValue is decimal)
            {
                isNumber = true;

                double val = System.Convert.ToDouble(cellValue);
                // OR-ing keeps isLong true once any earlier cell has gone past int.MaxValue.
                isLong = isLong || val > int.MaxValue;

                if (Math.Abs(val) > double.Epsilon && Math.Abs(val % 1) > double.Epsilon)
                {
                    columnDataType = "Real";
                }
            }
            else if (cellValue is DateTime)
            {
                columnDataType = "DateTime";
                // A DateTime returns true right away. Any other type (for example null or bool)
                // leaves columnDataType unchanged.
                return true;
            }

            return columnDataType != null;
        }

        public static string FallbackColumnDataType(string columnDataType, bool isNumber, bool isLong)
        {
            // if datatype is not set yet, make it an integer column,
            // or string if dealing with text
            if (columnDataType == null)
            {
                if (isNumber)
                {
                    columnDataType = isLong ? "Int64" : "Integer";
                }
                else
                {
                    columnDataType = "String";
                }
            }

            return columnDataType;
        }

        public static string GetValidColumnName(string columnName)
        {
            // The lazy `+?` matches one character at a time, so each non-word character becomes
            // its own underscore: "a  b" gives "a__b". A null name makes Regex.Replace throw
            // ArgumentNullException.
            return Regex.Replace(columnName, @"[^\w\d_]+?", "_");
        }

        public static RalsaZo.Atlas.Common.Metadata.Entity CreateEntityFromListObject(string entityName, string entityLabel, List<LocalTableColumn> columns)
        {
            // Marks the entity as a local data source and gives it the name and label passed in.
            var entityDs = new RalsaZo.Atlas.Common.Metadata.Entity().SetName(entityName).SetLabel(entityLabel);
            entityDs.DsType = DataSourceType.Local;

            foreach (var column in columns)
            {
                var fieldDs = new EntityField().SetName(column.Name).SetLabel(column.Label).SetFieldType(column.Type);
                // Each field is stored under its column name.
                entityDs.Fields[column.Name] = fieldDs;
            }
            return entityDs;
        }
    }
}
