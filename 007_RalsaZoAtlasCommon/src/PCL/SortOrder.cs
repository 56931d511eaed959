/*
 * Sort directions. None comes last, so the default zero value is Ascending.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum SortOrder
    {
        Ascending,

        Descending,

        None
    }
}
