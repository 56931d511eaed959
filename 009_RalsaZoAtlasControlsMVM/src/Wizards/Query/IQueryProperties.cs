/*
 * Marker for the properties of a query being built (query, lookup or report); editors tell them apart
 * by type.
 */
namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    public interface IQueryProperties
    {
    }
}
