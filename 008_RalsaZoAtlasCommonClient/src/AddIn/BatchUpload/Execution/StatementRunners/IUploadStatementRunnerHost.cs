/*
 * Upload services for statement runners: splitting an upload statement, and running an upload
 * query either on its own data, optionally skipping when empty, or on supplied rows.
 */
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using System.Collections.Generic;
using RalsaZo.Atlas.CommonClient.AddIn.Upload;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution.StatementRunners
{
    public interface IUploadStatementRunnerHost
    {
        SplitTaskResult SplitUploadStatement(UploadStatement uploadStatement);

        ResolveUploadResult RunUpload(UploadQuery uploadQuery, bool skipIfNoData);

        ResolveUploadResult RunUpload(UploadQuery uploadQuery, IList<IQueryResult> uploadData);
    }
}
