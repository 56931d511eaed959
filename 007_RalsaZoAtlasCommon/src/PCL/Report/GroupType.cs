/*
 * Report grouping positions: row, side or top.
 */
namespace RalsaZo.Atlas.Common.PCL.Report
{
    public enum GroupType
    {
        Row,

        Side,

        Top
    }
}
