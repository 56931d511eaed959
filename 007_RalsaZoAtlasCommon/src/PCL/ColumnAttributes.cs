/*
 * Keys for per-column settings: formatting, totals, periods, ranges, labels, sort order and
 * cross-tab or matrix column type.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum ColumnAttributes
    {
        /// <summary>
        /// Members take implicit values from zero in declaration order, so inserting one shifts
        /// every later value.
        /// </summary>
        ManagedColumnContent,

        TotalsCalculation,

        FormatString,

        ShowMissingPeriods,

        OutputColumnNo,

        FromToDateFormat,

        DataRoundingType,

        MultiColumn,

        NumColumns,

        Period,

        PeriodCount,

        StartDateFieldKey,

        SkipZero,

        Mandatory,

        Instructions,

        Incremental,

        RangeFrom,

        RangeTo,

        CustomLabel,

        ManagedColumnTotalsCalculation,

        // For Context Menu --> Moves Column Up || Down 
        SortOrder,

        CrossTabColumnType,

        MatrixColumnType
    }
}
