/*
 * Builds the runner for a statement run. Visit dispatches on the statement's type to a matching
 * runner, here an upload runner, and Create wraps the result in BatchOperationStatementRunner.
 * Each call creates new runner objects, so nothing carries over between statements or between
 * Execute and OnFrameCompleted.
 */
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.Batch.Visitors;
using RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution.StatementRunners;
using System;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution
{
    /// <summary>
    /// DEV NOTE:
    /// NEW STATEMENTS NEED TO UPDATE THIS FACTORY!
    /// </summary>
    [BatchStatementImpl(Description = "Need to implement Visitor for each statement type")]
    public class StatementRunnerFactory : StatementVisitorBase<StatementRunnerBase>
    {
        public StatementRunnerFactory(IBatchStatementExecutionHost host)
        {
            Host = host;
        }

        private IBatchStatementExecutionHost Host { get; }

        public StatementRunnerBase Create(StatementRun statementRun)
        {
            var statement = statementRun.Statement;
            return InnerCreateBatchOperationStatementRunner(
                statement,
                Visit(statement)
            );
        }

        private StatementRunnerBase InnerCreateBatchOperationStatementRunner(Statement statement, StatementRunnerBase runner)
        {
            return new BatchOperationStatementRunner(statement, Host, runner);
        }

        public override StatementRunnerBase Visit(UploadStatement statement)
        {
            // The upload runner gets its own host object from the execution host, not the
            // execution host itself.
            return new UploadStatementRunner(Host.GetUploadStatementRunnerHost(), statement);
        }

        private Exception OnUnsupportedStatement(Statement statement)
        {
            throw new Exception("Unsupported operation: " + statement.GetType().Name);
        }
    }
}
