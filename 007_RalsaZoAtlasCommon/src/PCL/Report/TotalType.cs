/*
 * How report totals are produced: as formulas or as a ListObject.
 */
namespace RalsaZo.Atlas.Common.PCL.Report
{
    public enum TotalType
    {
        Formula,

        ListObject
    }
}
