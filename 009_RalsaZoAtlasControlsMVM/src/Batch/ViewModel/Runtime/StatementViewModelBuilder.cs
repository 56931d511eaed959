/*
 * Builds a StatementViewModel for a statement run by visiting the run's statement. The Visit
 * overload for the statement's type wraps it in a type-specific common view model and pairs that
 * with the stored run and the runtime.
 */
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.Batch.Visitors;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Common;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Runtime
{

    [BatchStatementImplAttribute(Description = "Need to implement Visitor for each statement type")]
    public class StatementViewModelBuilder : StatementVisitorBase<StatementViewModel>
    {
        public StatementViewModelBuilder(BatchRuntimeViewModel runtime)
        {
            Runtime = runtime;
        }

        public StatementViewModel BuildViewModel(StatementRun statementRun)
        {
            // Stored before Visit because the overloads receive only the statement and read the
            // run from this property; one builder therefore builds one view model at a time.
            StatementRun = statementRun;
            return Visit(StatementRun.Statement);
        }

        private StatementRun StatementRun { get; set; }
        private BatchRuntimeViewModel Runtime { get; }



        private StatementViewModel CreateStatement(CommonStatementViewModel statement)
        {
            return new StatementViewModel(Runtime, statement, StatementRun);
        }

        public override StatementViewModel Visit(UploadStatement statement)
        {
            return CreateStatement(new UploadCommonStatementViewModel(statement));
        }
    }
}
