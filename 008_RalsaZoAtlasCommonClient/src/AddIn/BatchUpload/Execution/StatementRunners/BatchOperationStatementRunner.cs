/*
 * Wraps a statement's inner runner so that the operation it returns records the statement's
 * outcome. Execute gets the inner operation and decorates it, passing its estimate through
 * unchanged. The decorated sequence relays each step and turns an exception into an error. If
 * nothing threw, it ends with an error on cancellation or otherwise a success. Frame completion is
 * forwarded to the inner runner.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.CommonClient.AddIn.BatchOperations;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution.StatementRunners
{
    public class BatchOperationStatementRunner : StatementRunnerBase
    {
        public BatchOperationStatementRunner(Statement statement,
            IBatchStatementExecutionHost host,
            StatementRunnerBase runner) : base(statement)
        {
            Host = host;
            Runner = runner;
        }

        private IBatchStatementExecutionHost Host { get; }
        private StatementRunnerBase Runner { get; }

        public override IBatchOperation Execute(RunStatementParameter parameter)
        {
            var operation = Runner.Execute(parameter);

            return LogStatusExecution(parameter.StatementRun, operation);
        }

        private IBatchOperation LogStatusExecution(StatementRun statementRun, IBatchOperation operation)
        {
            return new BatchOperationDecorator(InnerExecute, operation.EstimateRunTotal);

            IEnumerable<bool> InnerExecute(CancellationToken cancel)
            {
                using (var runner = operation.Run(cancel).GetEnumerator())
                {
                    var hasError = false;
                    bool moveNextSuccess = false;
                    do
                    {
                        // An exception thrown while advancing the inner sequence goes to OnError
                        // and stops the loop after this pass.
                        try
                        {
                            moveNextSuccess = runner.MoveNext();
                        }
                        catch (Exception ex)
                        {
                            hasError = true;
                            OnError(statementRun, ex);
                        }

                        yield return runner.Current;
                    } while (moveNextSuccess && !hasError);

                    // An outcome is recorded only if the state is still Ready and nothing threw,
                    // so a state the inner runner already changed is kept. The cancel check
                    // happens after the inner sequence has ended.
                    if (statementRun.GetStatus().State == ExecutionState.Ready && !hasError)
                    {
                        if (cancel.IsCancellationRequested)
                        {
                            OnError(statementRun, "Operation was cancelled");
                        }
                        else
                        {
                            OnSuccess(statementRun);
                        }
                    }
                }
            }
        }

        public override void OnFrameCompleted(RunStatementParameter parameter)
        {
            Runner.OnFrameCompleted(parameter);
        }
    }
}
