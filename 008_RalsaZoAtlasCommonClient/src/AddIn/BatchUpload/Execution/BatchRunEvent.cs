/*
 * Kinds of batch run notification: batch and statement start and end, plus progress.
 */
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
namespace RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution
{
    public enum BatchRunEvent
    {
        BatchExecuting,
        StatementExecuting,
        StatementExecuted,
        BatchExecuted,
        Progress
    }
}
