/*
 * Converts between A1-style cell references and numeric row and column positions. Parse matches an
 * optional leading "=", an optional sheet name before "!", and either a single cell or a
 * two-corner range. It turns column letters into numbers through GetColumnNumber, which keeps its
 * results in a shared static cache guarded by a lock. GetExcelColumnName and GetA1Address go the
 * other way, from numbers back to letters. Parse and CheckAbsoluteRowColumn share the regex built
 * in the static constructor.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel
{
    public class ExcelAddress
    {
        /// <summary>
        /// Ignore-case matching lets lowercase references such as "b2" parse. Named groups split
        /// out the sheet, the address text, the absolute markers and both range corners.
        /// </summary>
        private static Regex AddressRegex;
        private static readonly string A1ColumnLetters;
        /// <summary>
        /// Maps column letters to numbers for all instances. The ignore-case comparer lets "ab"
        /// find an entry stored as "AB".
        /// </summary>
        private static Dictionary<string, int> GetColumnNumberCache { get; set; }
            = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
        public int Column { get; set; }
        public int Row { get; set; }
        public int NumRows { get; set; }
        public int NumColumns { get; set; }
        public string Address { get; set; }
        public string SheetName { get; set; }

        static ExcelAddress()
        {
            A1ColumnLetters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            RegexOptions addressRegexOptions = RegexOptions.IgnoreCase | RegexOptions.Compiled;
            // The first column is limited to one to three letters, while Column2 takes any number
            // of letters. Both corners share the AbsColumn and AbsRow group names.
            AddressRegex = new Regex(@"^=?(?:(?<sheet>.+?)!)?(?<address>(?<AbsColumn>\$)?(?<Column>[A-Z]{1,3})(?<AbsRow>\$)?(?<Row>\d+)(?:\:(?<AbsColumn>\$)?(?<Column2>[A-Z]+)(?<AbsRow>\$)?(?<Row2>\d+))?)$", addressRegexOptions);
        }

        public static ExcelAddress Parse(string address)
        {
            Match match = AddressRegex.Match(address);
            string sheet = string.Empty;
            if (match.Success)
            {
                if (match.Groups["sheet"].Success)
                {
                    sheet = match.Groups["sheet"].Value;
                    // A quoted sheet name loses its outer quotes and its doubled quotes collapse,
                    // so 'My ''Data'''!A1 gives the sheet My 'Data'. The length check stops a lone
                    // "'" from counting as both ends.
                    if (sheet.StartsWith("'") && sheet.EndsWith("'") && sheet.Length > 1)
                    {
                        sheet = sheet.Substring(1, sheet.Length - 2).Replace("''", "'");
                    }
                }
                int column = GetColumnNumber(match.Groups["Column"].Value);
                int row = int.Parse(match.Groups["Row"].Value);
                int numColumns = 1;
                int numRows = 1;
                // Ranges are inclusive. For Sheet1!$B$2:D5, column 2 and column2 4 give 3 columns,
                // and row 2 and row2 5 give 4 rows. A single cell stays at 1 by 1.
                if (match.Groups["Column2"].Success)
                {
                    int column2 = GetColumnNumber(match.Groups["Column2"].Value);
                    int row2 = int.Parse(match.Groups["Row2"].Value);
                    numColumns = (column2 - column) + 1;
                    numRows = (row2 - row) + 1;
                }
                return new ExcelAddress
                {
                    SheetName = sheet,
                    Address = match.Groups["address"].Value,
                    Row = row,
                    Column = column,
                    NumRows = numRows,
                    NumColumns = numColumns
                };
            }
            // Input that doesn't match the pattern yields null rather than an exception.
            return null;
        }

        private static int GetColumnNumber(string column)
        {
            // The lock is released during the computation, so two threads may compute the same
            // column at once. Both write the same value, so the result is unaffected.
            lock (GetColumnNumberCache)
            {
                if (GetColumnNumberCache.TryGetValue(column, out int cachedValue))
                    return cachedValue;
            }
            int ndx = 0;
            int location_length = A1ColumnLetters.Length;
            column = column.ToUpper();
            foreach (char col_char in column)
            {
                int ndx_char_val = A1ColumnLetters.IndexOf(col_char) + 1;
                // Letters are read as base-26 digits where A is 1. For "AB" this gives 0*26+1 = 1,
                // then 1*26+2 = 28.
                ndx = (ndx * location_length) + ndx_char_val;
            }
            lock (GetColumnNumberCache)
            {
                GetColumnNumberCache[column] = ndx;
            }
            return ndx;
        }

        public override string ToString()
        {
            // Row comes first, so B3 prints as "3, 2".
            return (Row + ", " + Column);
        }

        public static void CheckAbsoluteRowColumn(string address, out bool isAbsoluteColumn, out bool isAbsoluteRow)
        {
            Match match = AddressRegex.Match(address);
            // When the address doesn't match, both groups fail and both flags come back false.
            // Because the group names repeat, a "$" on either corner of a range sets the flag.
            isAbsoluteColumn = match.Groups["AbsColumn"].Success;
            isAbsoluteRow = match.Groups["AbsRow"].Success;
        }

        public static string GetA1Address(int row, int column)
        {
            string excelColumnName = GetExcelColumnName(column);
            return string.Format("{0}{1}", excelColumnName, row);
        }

        /// <summary>
        /// Converts a numeric index into a corresponding
        /// Excel column name.
        /// </summary>
        ///  <param name="columnNumber"></param>
        /// <returns>Excel name of column in A1 notation.</returns>
        public static string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = "";
            while (dividend > 0)
            {
                // Subtracting one before the modulo maps 1..26 to A..Z with no zero digit. For 28:
                // remainder 1 gives "B", then dividend (28-1)/26 = 1 gives "A", so the result is
                // "AB". Zero or negative input returns an empty string.
                int remainder = (dividend - 1) % 26;
                columnName = System.Convert.ToChar(65 + remainder).ToString() + columnName;
                dividend = (dividend - remainder) / 26;
            }

            return columnName;
        }

        public string ToA1Address()
        {
            // Only the top-left cell is written, without "$" markers or the range size, and the
            // sheet name is joined exactly as stored.
            return SheetName + "!" + GetA1Address(Row, Column);
        }
    }
}
