using System.Collections.Generic;
using RalsaZo.Atlas.CommonClient.AddIn.Common;

namespace RalsaZo.Atlas.CommonClient.AddIn.Excel.ControlResolver
{
    /// <summary>
    /// The workbook as ExcelControlResolver reads it. Ranges are the host's own objects.
    /// </summary>
    public interface IExcelControlResolverHost
    {
        void ResetReferenceRange();

        object GetRange(string queryId);

        /// <summary>
        /// Range that row-relative references ([@Column]) are read against.
        /// </summary>
        void SetReferenceRange(object range);

        /// <summary>
        /// Cell values of a named cell/range, a table column or a column of the reference range;
        /// null when the reference does not exist.
        /// </summary>
        List<object> GetValues(AtlasReference reference, bool isFormatted);
    }
}
