/*
 * Row kinds in report output: data, headers, title, grand total and blank.
 */
namespace RalsaZo.Atlas.Common.PCL.Report.Presentation
{
    public enum RowType
    {
        Data,

        ReportColumnHeader,

        GrandTotal,

        Blank,

        DataHeader,

        ReportTitle
    }
}
