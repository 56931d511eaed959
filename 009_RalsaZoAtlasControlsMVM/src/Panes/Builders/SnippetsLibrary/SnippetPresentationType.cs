/*
 * Every snippet kind in one list: query presentations, five chart kinds, a cache, four upload
 * kinds and batch tasks.
 */
namespace RalsaZo.Atlas.Controls.MVM.Panes.Builders.SnippetsLibrary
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
		ChartBar,
		ChartLine,
		ChartArea,
		ChartPie,
		ChartScatter,
		Cache,
		Append,
		Update,
		Replace,
		Journal,
		BatchTask
	}
}
