/*
 * Runs the Excel-side checks before a query. Unless the run is a refresh, it asks the filter
 * generator to build the query's filters and cancels the result if any filter is invalid.
 */
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.CommonClient.AddIn.QueryRunner;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.QueryRunner
{
    public class ExcelAddInRunQuery : AddInRunQueryBase
    {
        public ExcelAddInRunQuery(IAddInFilterGenerator filterGenerator)
        {
            FilterGenerator = filterGenerator;
        }

        private IAddInFilterGenerator FilterGenerator { get; }

        protected override AddInRunQueryResult InternalRun(RunQueryParameter parameter)
        {
            var result = new AddInRunQueryResult();

            var isRefreshing = parameter.IsRefreshing;
            var query = parameter.Query;

            if (!isRefreshing)
            {
                bool hasInvalidFilter = false;

                // With no filter generator the call is skipped, hasInvalidFilter stays false, and
                // the result is returned uncancelled.
                FilterGenerator?.GenerateFilters(query, out hasInvalidFilter);

                if (hasInvalidFilter)
                {
                    result.Cancel();
                    return result;
                }
            }

            return result;
        }
    }
}
