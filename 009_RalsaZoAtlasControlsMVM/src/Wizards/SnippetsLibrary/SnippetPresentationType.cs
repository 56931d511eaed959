/*
 * Presentation kinds a snippet can have, covering reports, lookups, append, update, replace,
 * journal and batch tasks.
 */
namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary
{
    public enum SnippetPresentationType
    {
        Balance,
        Table,
        ReportMatrix,
        ReportList,
        ReportPivotTable,
        ReportSummary,
        Lookup,
        Append,
        Update,
        Replace,
        Journal,
        BatchTask
    }
}
