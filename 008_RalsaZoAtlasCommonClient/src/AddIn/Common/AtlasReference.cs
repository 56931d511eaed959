/*
 * Parses a reference text such as "=Orders.Amount", "=Region" or "[@Amount]" into an
 * AtlasReference whose Format records which form matched. ParseAddIn tries table-and-column first
 * and then a plain name; ParseExcel also recognises the row-relative column forms of Excel
 * structured references. The factory methods fill Name and ColumnName according to the form and
 * keep the untouched input in RefersTo.
 */
using System.Text.RegularExpressions;

namespace RalsaZo.Atlas.CommonClient.AddIn.Common
{
    public class AtlasReference
    {
        /// <summary>
        /// The table part may not contain dots or double quotes, so the first dot splits the text:
        /// "Orders.Line.Amount" gives table "Orders" and column "Line.Amount".
        /// </summary>
        private static readonly Regex TableColumnRegex = new Regex(@"^=?(?<TableName>[^"".]+)\.(?<ColumnName>.+)$", RegexOptions.Compiled);
        private static readonly Regex NameRegex = new Regex(@"^=?(?<Name>.+)$", RegexOptions.Compiled);

        private static readonly Regex ExcelRelativeColumnRegex =
            new Regex(@"^=?(?:(\[@\[(?<ColumnName>[^\]]+)\]\])|(\[@(?<ColumnName>[^\]]+)\]))$", RegexOptions.Compiled);

        /// <summary>
        /// When produced by the parsers, Name holds the control name for Raw, the table name for
        /// TableAndColumn and null for RelativeColumn, in each case without the leading "=".
        /// </summary>
        public string Name { get; set; }
        public string ColumnName { get; set; }
        public bool IsTableColumn => Format == AddressFormat.RelativeColumn || Format == AddressFormat.TableAndColumn;
        private string RefersTo { get; set; }
        public AddressFormat Format { get; set; }

        public static AtlasReference CreateName(string refersTo, string controlName)
        {
            return new AtlasReference
            {
                RefersTo = refersTo,
                Name = controlName,
                Format = AddressFormat.Raw
            };
        }

        private static AtlasReference CreateTableColumn(string refersTo, string tableName, string columnName)
        {
            return new AtlasReference
            {
                RefersTo = refersTo,
                Name = tableName,
                ColumnName = columnName,
                Format = AddressFormat.TableAndColumn
            };
        }

        private static AtlasReference CreateRelativeColumn(string refersTo, string columnName)
        {
            return new AtlasReference
            {
                RefersTo = refersTo,
                Name = null,
                ColumnName = columnName,
                Format = AddressFormat.RelativeColumn,
            };
        }

        public static AtlasReference ParseAddIn(string refersTo)
        {
            // Null, empty or blank text gives null rather than a Raw reference.
            if (string.IsNullOrWhiteSpace(refersTo))
            {
                return null;
            }

            var match = TableColumnRegex.Match(refersTo);
            if (match.Success)
            {
                var tableName = match.Groups["TableName"].Value;
                var columnName = match.Groups["ColumnName"].Value;

                return CreateTableColumn(refersTo, tableName, columnName);
            }

            // Anything that is not table-and-column falls through to a Raw name, so in this parser
            // "[@Amount]" becomes a name "[@Amount]" and never a relative column.
            match = NameRegex.Match(refersTo);
            if (match.Success)
            {
                var controlName = match.Groups["Name"].Value;

                return CreateName(refersTo, controlName);
            }

            return null;
        }

        /// <summary>
        /// Same order as ParseAddIn with the Excel row-relative column form tried in between, so
        /// "Orders.Amount" is never read as a relative column; a text that is a row-relative column
        /// ("[@Unit.Price]") is read as one even though it holds a dot.
        /// </summary>
        public static AtlasReference ParseExcel(string refersTo)
        {
            if (string.IsNullOrWhiteSpace(refersTo))
            {
                return null;
            }

            var match = TableColumnRegex.Match(refersTo);
            if (match.Success && !ExcelRelativeColumnRegex.IsMatch(refersTo))
            {
                var tableName = match.Groups["TableName"].Value;
                var columnName = match.Groups["ColumnName"].Value;

                return CreateTableColumn(refersTo, tableName, columnName);
            }

            // Reached for a relative-column text or for any text without a table.column split:
            // "=[@Amount]" gives ColumnName "Amount" with Name null.
            match = ExcelRelativeColumnRegex.Match(refersTo);
            if (match.Success)
            {
                var columnName = match.Groups["ColumnName"].Value;

                return CreateRelativeColumn(refersTo, columnName);
            }

            match = NameRegex.Match(refersTo);
            if (match.Success)
            {
                var controlName = match.Groups["Name"].Value;

                return CreateName(refersTo, controlName);
            }

            return null;
        }
    }
}
