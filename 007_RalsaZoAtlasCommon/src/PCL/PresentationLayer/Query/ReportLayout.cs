/*
 * Report layout styles: tabular, compact, sparklines, or outline with subtotals.
 */
namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query
{
    public enum ReportLayout
    {
        Tabular,

        Compact,

        Sparklines,

        OutlineWithSubtotals
    }
}
