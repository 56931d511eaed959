/*
 * Base for per-statement runners. Execute turns a run parameter into a batch operation, and the
 * static helpers record the outcome on a statement run's status. OnError sets the error state but
 * appends a message only when it is non-empty, so passing a null exception just marks the error.
 * OnFrameCompleted is a hook that does nothing unless overridden.
 */
using System;
using RalsaZo.Atlas.CommonClient.AddIn.BatchOperations;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.Batch.Visitors;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution.StatementRunners
{
    /// <summary>
    /// XXX IMPORTANT! : Do not change the name of the statements as these are references by the UnitTest
    /// </summary>
    [BatchStatementImpl(Description = "Need to implement for each statement type")]
    public abstract class StatementRunnerBase
    {
        public abstract IBatchOperation Execute(RunStatementParameter parameter);

        protected StatementRunnerBase(Statement statement)
        {
            Statement = statement;
        }

        private Statement Statement { get; }

        protected static void OnSuccess(StatementRun statement)
        {
            // Only the state changes; messages recorded earlier on the status are left in place.
            statement.GetStatus().State = ExecutionState.Success;
        }

        protected static void OnError(StatementRun statement, Exception e = null)
        {
            OnError(statement, e?.Message);
        }

        protected static void OnError(StatementRun statement, string error)
        {
            var status = statement.GetStatus();
            status.State = ExecutionState.Error;
            if (!string.IsNullOrEmpty(error))
            {
                status.ErrorMessages.Add(error);
            }
        }

        public virtual void OnFrameCompleted(RunStatementParameter parameter)
        {
        }
    }
}
