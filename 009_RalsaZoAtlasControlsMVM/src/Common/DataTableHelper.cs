/*
 * Turns query definitions, query results and upload templates into System.Data tables. The result
 * overload of BuildDataTable first makes one column per query column, named col0, col1 and so on
 * and typed from each column's computed type, then reads every result row into it. Values are
 * placed by position, so the result's column order must match the query's.
 * AddUploadColumnsToDataTable adds string columns whose defaults name where each value comes from.
 * GetUploadTemplateColumnDataIndices maps template columns to result positions by field key.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Controls.MVM.Common
{
    public static class DataTableHelper
    {
        #region Public Methods

        /// <summary>
        /// Returns an empty table with no columns and no rows.
        /// </summary>
        public static System.Data.DataTable CreateSample()
        {
            return new System.Data.DataTable();
        }

        public static System.Data.DataTable BuildDataTable(IQueryResult result)
        {
            System.Data.DataTable table = BuildDataTable(result.UnionQuery);
            PopulateResult(result, table);
            return table;
        }

        public static System.Data.DataTable BuildDataTable(IUnionQuery query)
        {
            System.Data.DataTable table = new System.Data.DataTable();
            for (int i = 0; i < query.Columns.Count; i++)
            {
                var column = query.Columns[i];
                var type = TypeUtil.DataType(column.GetComputedType());
                // The caption falls back in order: custom label, then label, then, for field
                // columns only, the field's label. It can still end up empty.
                var label = string.IsNullOrEmpty(column.CustomLabel)
                    ? column.Label
                    : column.CustomLabel;

                if (string.IsNullOrEmpty(label) && column is FieldColumn fieldColumn)
                {
                    label = fieldColumn.Field.Label;
                }

                // Names come from the position, not the label, so empty or repeated captions
                // cannot clash; e.g. the third query column becomes col2 whatever its caption.
                System.Data.DataColumn dataColumn = new System.Data.DataColumn(GenerateDataColumnName(i), type)
                                                        {
                                                            Caption = label
                                                        };
                table.Columns.Add(dataColumn);
            }

            return table;
        }

        public static string GenerateDataColumnName(int index)
        {
            return $"col{index}";
        }
        #endregion

        #region Private Methods

        private static void PopulateResult(IQueryResult result, System.Data.DataTable table)
        {
            // The reader is initialised first, and Read is then looped until it returns false,
            // adding one table row per result row.
            result.InitReader();
            while (result.Read())
            {
                System.Data.DataRow row = table.NewRow();
                // Takes one value per result column name, in that order. ItemArray fills table
                // columns by position, so a result with more values than the table has columns
                // makes this assignment throw.
                row.ItemArray = result.ColumnNames.Select(result.GetValue).ToArray();
                table.Rows.Add(row);
            }
        }

        public static void AddUploadColumnsToDataTable(UploadTemplate template, System.Data.DataTable table)
        {
            for (int i = 0; i < template.Columns.Count; i++)
            {
                UploadColumn column = template.Columns[i];
                string fieldlabel = column.Field.Label;
                // With no label, the field's Name is used instead, which needs the field to be a
                // Field, since the cast throws otherwise.
                if (string.IsNullOrEmpty(fieldlabel))
                {
                    fieldlabel = ((Field)column.Field).Name;
                }
                string label = GenerateDataColumnName(i);

                // The default shows the value's source in parentheses, checked in this order:
                // parent field name, then child field, then number sequence; at most one applies.
                // E.g. a parent field name Customer gives the default (Customer).
                string def = string.Empty;
                if (column.HasParentFieldName)
                {
                    def = "(" + column.ParentFieldName + ")";
                }
                else if (column.HasChildFieldKey)
                {
                    // The child key is resolved to a field name through the template's query; when
                    // that yields null, the raw key is used.
                    string childfieldName = ((Field)template.Query.GetField(column.ChildFieldKey))?.Name ?? column.ChildFieldKey;
                    def = "(" + childfieldName + ")";
                }
                else if (column.IsNumberSequence)
                {
                    string numberSequenceName;
                    // A number-sequence column without a NumberSequence attribute gets no default.
                    if (((Field)column.Field).Attributes.TryGetValue("NumberSequence", out numberSequenceName))
                    {
                        def = "(" + numberSequenceName + ")";
                    }
                }

                // Named by position like the query tables but captioned with the field label. No
                // type is given, so the column holds strings.
                System.Data.DataColumn dataColumn = new System.Data.DataColumn(label)
                {
                    Caption = fieldlabel,
                };
                if (!string.IsNullOrEmpty(def))
                {
                    dataColumn.DefaultValue = def;
                }
                table.Columns.Add(dataColumn);
            }
        }

        /// <summary>
        /// Builds, for each template column in order, the index of the result column whose name
        /// equals its FieldKey, ignoring case; e.g. result columns [Id, NAME] and keys [name, id]
        /// give [1, 0]. Returns false as soon as one key is missing, keeping the indices found so
        /// far. Returns true with an empty list when the result or its column names are null.
        /// </summary>
        public static bool GetUploadTemplateColumnDataIndices(UploadTemplate uploadTemplate,
                                                              IQueryResult queryResult,
                                                              out IList<int> columnIndices)
        {
            columnIndices = new List<int>();

            if (queryResult?.ColumnNames != null)
            {
                // ToDictionary throws when two result column names differ only in case, because
                // the comparer treats them as one key.
                var columnLookup = queryResult.ColumnNames
                    .Select((key, index) => new
                    {
                        key,
                        index
                    })
                    .ToDictionary(pair => pair.key, pair => pair.index, System.StringComparer.InvariantCultureIgnoreCase);
                foreach (UploadColumn column in uploadTemplate.Columns)
                {
                    string colName = column.FieldKey;
                    int index;
                    if (columnLookup.TryGetValue(colName, out index))
                    {
                        columnIndices.Add(index);
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        #endregion
    }
}
