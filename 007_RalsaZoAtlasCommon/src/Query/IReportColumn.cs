/*
 * A report column that exposes a settable integer Order.
 */
namespace RalsaZo.Atlas.Common.Query
{
    public interface IReportColumn
    {
        int Order { get; set; }
    }
}
