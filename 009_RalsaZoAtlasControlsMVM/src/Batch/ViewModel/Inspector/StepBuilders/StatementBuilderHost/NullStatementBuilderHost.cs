/*
 * A host that does nothing. Every request for a parameter source returns
 * NullLookupItemSource.Sample, and instances come only from Sample because the constructor is
 * private.
 */
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements;
using RalsaZo.Atlas.Controls.MVM.Common.Lookup;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders.StatementBuilderHost
{
    public class NullStatementBuilderHost : IStatementBuilderHost
    {
        private NullStatementBuilderHost()
        {

        }

        LookupItemSource IStatementBuilderHost.CreateParameterSource(StatementViewModel statement)
        {
            return NullLookupItemSource.Sample;
        }

        public static NullStatementBuilderHost Sample
        {
            get { return new NullStatementBuilderHost(); }
        }
    }
}
