/*
 * Bundles the runner logic with the statement run being executed, giving statement runners access
 * to the batch's variables, stack and resolver.
 */
using RalsaZo.Atlas.Common.PCL.Batch.Statements;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution.StatementRunners
{
    public class RunStatementParameter
    {
        public RunStatementParameter(BatchRunnerLogic program, StatementRun statementRun)
        {
            Program = program;
            StatementRun = statementRun;
        }

        public BatchRunnerLogic Program { get; private set; }
        public StatementRun StatementRun { get; private set; }
    }
}
