/*
 * Turns a statement model into an editor for a brand-new step in two stages. First the visitor
 * maps the model to a fresh, empty statement view model. Then a StatementViewModelBuilderFactory
 * created with isEditing false builds the matching editor. The step after which the new one is
 * inserted is passed on as that factory's selection statement.
 */
namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Forms
{
    using Atlas.Common.PCL.Batch.Statements;
    using Atlas.Common.PCL.Batch.Visitors;
    using Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements;
    using Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders;
    using StatementBuilderHost = Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders.StatementBuilderHost;
    using System;
    using System.Collections.Generic;

    [BatchStatementImpl(Description = "Need to implement Visitor for each statement type")]
    public class NewStatementBuilderFactory : StatementVisitorBase<StatementViewModel>
    {
        public NewStatementBuilderFactory(
            ShowDialogParameter dialogParameter,
            IAtlasController atlas,
            PickControlDelegate pickCallback,
            StatementViewModel insertAfterStatement,
            Func<IEnumerable<StatementViewModel>> getTopLevelStatements,
            StatementBuilderHost.IStatementBuilderHost host
        )
        {
            this.Host = host;

            this.Factory = new StatementViewModelBuilderFactory(dialogParameter, atlas, pickCallback, insertAfterStatement, getTopLevelStatements, false, host);
        }

        private StatementBuilderHost.IStatementBuilderHost Host { get; }
        private StatementViewModelBuilderFactory Factory { get; }


        public StatementBuilderBase BuildBuilder(Statement statement)
        {
            // This overload goes through the visitor first; the StatementViewModel overload skips
            // that step for callers that already hold a view model.
            var statementViewModel = this.Visit(statement);
            return this.BuildBuilder(statementViewModel);
        }

        public StatementBuilderBase BuildBuilder(StatementViewModel statementViewModel)
        {
            return this.Factory.BuildBuilder(statementViewModel);
        }


        /// <summary>
        /// None of the incoming statement's contents are copied; the result is always a default
        /// UploadStatementViewModel.
        /// </summary>
        public override StatementViewModel Visit(UploadStatement statement)
        {
            return new UploadStatementViewModel();
        }
    }
}
