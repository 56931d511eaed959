/*
 * Gives a step builder its parameter lookup source. It creates a
 * BatchInspectorParameterLookupSource from the batch inspector, a statement and the pick-range
 * callback supplied at construction.
 */
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Forms;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements;
using RalsaZo.Atlas.Controls.MVM.Common.Lookup;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders.StatementBuilderHost
{
    public class BatchInspectorStatementBuilderHost : IStatementBuilderHost
    {
        public BatchInspectorStatementBuilderHost(BatchInspectorViewModel inspector, StatementViewModel selectedStatement, PickControlDelegate pickRangeCallback)
        {
            this.Inspector = inspector;
            SelectedStatement = selectedStatement;
            PickRangeCallback = pickRangeCallback;
        }

        private BatchInspectorViewModel Inspector { get; }

        private StatementViewModel SelectedStatement { get; }

        private PickControlDelegate PickRangeCallback { get; }

        LookupItemSource IStatementBuilderHost.CreateParameterSource(StatementViewModel statement)
        {
            // A statement given at construction takes priority over the argument; the argument is
            // used only when that one is null.
            return new BatchInspectorParameterLookupSource(Inspector, SelectedStatement ?? statement, PickRangeCallback);
        }
    }
}
