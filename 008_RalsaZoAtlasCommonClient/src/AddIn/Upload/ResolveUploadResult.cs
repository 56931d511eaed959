/*
 * Bundles an upload query with its transaction logs and data. HasErrors and HasWarning are
 * computed from the logs each time they are read. The return field value is taken from the logs
 * through TransactionLogHelper.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.CommonClient.AddIn.BatchUpload;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.Upload
{
    public class ResolveUploadResult
    {
        public UploadQuery UploadQuery { get; }
        public IList<TransactionLog> Logs { get; }
        public IList<IQueryResult> Data { get; }
        public bool HasErrors => Logs.Any(l => l.ErrorMessages.Any());
        public bool HasWarning => Logs.Any(l => l.WarningMessages.Any());

        public string GetReturnFieldValue()
        {
            return TransactionLogHelper.GetReturnFieldValue(Logs, UploadQuery);
        }

        public ResolveUploadResult(IList<TransactionLog> logs, IList<IQueryResult> data, UploadQuery uploadQuery)
        {
            UploadQuery = uploadQuery;
            Logs = logs;
            Data = data;
        }

        /// <summary>
        /// Merges logs by position, so the i-th incoming log goes into the i-th log here. It does
        /// nothing if either list is null or if the counts differ. For example, one resolution log
        /// and two upload logs are left unmerged.
        /// </summary>
        public void MergeLogsFrom(ResolveUploadResult result)
        {
            if (result == null || result.Logs == null || Logs == null)
            {
                return;
            }

            if (!result.Logs.Count.Equals(Logs.Count))
            {
                return;
            }

            for (var i = 0; i < result.Logs.Count; i++)
            {
                Logs[i].Merge(result.Logs[i]);
            }

        }
    }
}
