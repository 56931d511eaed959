/*
 * Enumerates the seven presentation forms a query can take, four of them reports.
 */
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM
{
	public enum QueryPresentationType
	{
		Balance,
		ReportMatrix,
		ReportList,
		ReportPivotTable,
		ReportSummary,
		Table,
		Lookup,
	}
}
