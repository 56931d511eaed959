/*
 * Date rounding units. Quarter comes before Year here, unlike in MultiColumnPeriod.
 */
namespace RalsaZo.Atlas.Common.PCL.Query
{
    public enum DataRoundingType
    {
        Day,

        Week,

        Month,

        Quarter,

        Year,

        LedgerPeriod,

        None,

        HourStart
    }
}
