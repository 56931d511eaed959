/*
 * Inserts query output into the host as a report, chart, formula, lookup or label. Every call
 * carries the query, an error string and whether this is a refresh. Report and chart also get the
 * result, formula gets its formula text, and label gets its label text.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Controls.MVM.QueryRunner
{
	public interface IAddInRunQuery
	{
		void InsertReport(ClientQuery query, IQueryResult result, string error, bool isRefreshing);
		void InsertChart(ClientQuery query, IQueryResult result, string error, bool isRefreshing);
		void InsertFormula(ClientQuery query, string formula, string error, bool isRefreshing);
		void InsertLookup(ClientQuery query, string error, bool isRefreshing);
		void InsertLabel(ClientQuery query, string label, string error, bool isRefreshing);
	}
}
