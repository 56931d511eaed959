/*
 * Shared steps for Excel insert runners: query name validation through the host, skipped on
 * refresh, and a helper that zeroes record limits on a query clone.
 */
using System.Linq;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.QueryRunner
{
    public abstract class ExcelInsertQueryBase
    {
        protected ExcelInsertQueryBase(IExcelInsertQueryBaseHost host)
        {
            Host = host;
        }

        private IExcelInsertQueryBaseHost Host { get; }

        protected void ValidateQueryName(RunQueryParameter parameter)
        {
            if (parameter.IsRefreshing == false)
            {
                Host.ValidateQueryNameForInsert(parameter.Query);
            }
        }

        protected static void SetEmptyRecordResult(ClientQuery queryClone)
        {
            // Every server query under every master query of the union query gets RecordLimit 0.
            // The clone passed in is changed in place.
            var actualRecords = queryClone.UnionQuery.MasterQueries.SelectMany(master => master.ServerQueries);

            foreach (var parser in actualRecords)
            {
                parser.RecordLimit = 0;
            }
        }
    }
}
