/*
 * Implements the upload host on top of two subclass factories, one for upload logic and one for
 * the splitter. SplitUploadStatement swaps in the result of ObjectCopier.Clone as the statement's
 * query while it resolves and splits, then puts the original back. Resolve errors are returned in
 * the result, and no split is attempted. Both RunUpload overloads check their arguments and pass
 * through to the upload logic.
 */
using RalsaZo.Atlas.CommonClient.AddIn.Upload.UploadSplitter;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.CommonClient.AddIn.Upload;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using System.Collections.Generic;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution.StatementRunners
{
    public abstract class UploadStatementRunnerHostBase : IUploadStatementRunnerHost
    {
        /// <summary>
        /// Called once for each split; the returned splitter is used only for that call.
        /// </summary>
        protected abstract UploadTaskSplitter CreateUploadSplitter();

        /// <summary>
        /// Called on every resolve and run, so each operation uses whatever logic the subclass
        /// returns at that moment.
        /// </summary>
        protected abstract AddInUploadLogic GetUploadLogic();

        public SplitTaskResult SplitUploadStatement(UploadStatement uploadStatement)
        {
            // SplitResult stays null when resolving reports errors; callers read ResolveResult
            // first.
            SplitTaskResult result = new SplitTaskResult();

            // Both checks run before the query is swapped, so a throw here leaves the statement
            // untouched.
            if (uploadStatement == null)
                throw new System.NullReferenceException("SplitUploadStatement: 'uploadStatement' is null");
            if (uploadStatement.UploadQuery == null)
                throw new System.NullReferenceException("SplitUploadStatement: 'uploadStatement.UploadQuery' is null");

            UploadQuery originalUploadQuery = uploadStatement.UploadQuery;
            // The restore at the end runs in a finally block, so a throw still puts the
            // original back on the statement.
            uploadStatement.UploadQuery = ObjectCopier.Clone(uploadStatement.UploadQuery);
            try
            {

            //
            // resolve the query to be used in splitting into multiple uploads
            ResolveUploadResult res = ResolveUploadQuery(uploadStatement.UploadQuery, uploadStatement.SkipIfNoData);
            result.ResolveResult = res;
            if (result.ResolveResult.HasErrors == false)
            {
                UploadTaskSplitter splitter = CreateUploadSplitter();
                // The splitter sees the statement while its query is still the cloned one. It
                // receives a new list built from the resolved rows, so a null Data would throw
                // here.
                result.SplitResult = splitter.SplitTask(uploadStatement, new List<IQueryResult>(res.Data));
            }

            }
            finally
            {
                // Runs even when resolving or splitting throws, so the statement always ends up
                // holding its original query reference.
                uploadStatement.UploadQuery = originalUploadQuery;
            }
            return result;
        }

        private ResolveUploadResult ResolveUploadQuery(UploadQuery uploadQuery, bool skipIfNoData)
        {
            if (uploadQuery == null)
                throw new System.NullReferenceException("ResolveUploadQuery() : 'uploadQuery' cannot be null.");

            return GetUploadLogic().ResolveUploadQuery(uploadQuery, skipIfNoData);
        }

        public ResolveUploadResult RunUpload(UploadQuery uploadQuery, bool skipIfNoData)
        {
            if (uploadQuery == null)
                throw new System.NullReferenceException("RunUpload: 'uploadQuery' is null");

            // skipIfNoData is passed straight through; this host applies no rule of its own for
            // empty data.
            return GetUploadLogic().RunUploadQuery(uploadQuery, skipIfNoData);
        }

        public ResolveUploadResult RunUpload(UploadQuery uploadQuery, IList<IQueryResult> uploadData)
        {
            if (uploadQuery == null)
                throw new System.NullReferenceException("RunUpload: 'uploadQuery' is null");
            // The rows to upload must be present as well.
            if (uploadData == null)
                throw new System.NullReferenceException("RunUpload: 'uploadData' is null");

            // Unlike the other overload, this one takes the rows from the caller instead of
            // letting the logic fetch them.
            return GetUploadLogic().RunUploadQuery(uploadQuery, uploadData);
        }
    }
}
