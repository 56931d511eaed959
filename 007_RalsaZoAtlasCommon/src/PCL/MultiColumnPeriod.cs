/*
 * Period units for multi-column output. Quarter comes after Year here, so its value is 4.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum MultiColumnPeriod
    {
        Day,

        Week,

        Month,

        Year,

        Quarter
    }
}
