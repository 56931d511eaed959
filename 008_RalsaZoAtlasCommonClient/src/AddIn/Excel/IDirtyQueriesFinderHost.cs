/*
 * Host services for the dirty-queries finder: whether a workbook is active, creating an Excel
 * resolver host, and looking up queries by id or as details only.
 */
using RalsaZo.Atlas.CommonClient.AddIn.Excel.ControlResolver;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Office;
using RalsaZo.Atlas.CommonClient.AddIn.Excel;
using System.Collections.Generic;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel
{
    public interface IDirtyQueriesFinderHost
    {
        bool HasActiveWorkbook { get; }


        IExcelControlResolverHost CreateResolverHost();


        ClientQuery GetQueryById(string queryId);


        IEnumerable<QueryDetails> GetQueryDetailsOnly();
    }
}
