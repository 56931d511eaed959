/*
 * Turns a query result into a lazy stream of rows, each an array of values read by column name in
 * the order of columnNames.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Common.PCL.Report
{
    public static class Ext
    {
        /// <summary>
        /// Because this is an iterator, InitReader runs only when enumeration starts, and again on
        /// every new enumeration.
        /// </summary>
        public static IEnumerable<object[]> EnumerateResult(this IQueryResult queryResult, List<string> columnNames)
        {
            queryResult.InitReader();
            while (queryResult.Read())
            {
                yield return columnNames.Select(queryResult.GetValue).ToArray();
            }
        }
    }
}
