/*
 * Locale keys, used as named: xlListSeparator and sys9999.
 */
namespace RalsaZo.Atlas.Common.PCL.Report
{
    public enum Locale
    {
        xlListSeparator,

        sys9999
    }
}
