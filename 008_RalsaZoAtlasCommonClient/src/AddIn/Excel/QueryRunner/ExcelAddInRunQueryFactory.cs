/*
 * Builds an ExcelAddInRunQuery from the host. ResolveBaseHost is called first on every call, so
 * the host is resolved before its FilterGenerator is read.
 */
using RalsaZo.Atlas.CommonClient.AddIn.QueryRunner;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.QueryRunner
{
    public class ExcelAddInRunQueryFactory
    {
        public ExcelAddInRunQueryFactory(IExcelAddInRunQueryFactoryHost host)
        {
            Host = host;
        }

        private IExcelAddInRunQueryFactoryHost Host { get; }

        public ExcelAddInRunQuery ResolveExcelAddInRunQuery()
        {
            Host.ResolveBaseHost();

            return new ExcelAddInRunQuery(Host.FilterGenerator);
        }
    }
}
