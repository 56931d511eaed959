/*
 * For a given statement, builds the lookup source whose GetItems supplies the parameter choices
 * shown for that statement.
 */
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements;
using RalsaZo.Atlas.Controls.MVM.Common.Lookup;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders.StatementBuilderHost

{
	public interface IStatementBuilderHost
	{
		LookupItemSource CreateParameterSource(StatementViewModel statement);
	}
}
