/*
 * Picks and creates the editor for a statement view model by its runtime type. The edit dialog
 * uses it with isEditing true for every step it loads. The add path reaches it through
 * NewStatementBuilderFactory with isEditing false. Each editor receives the controller, the step,
 * that flag and the host.
 */
namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Forms
{
    using Atlas.Common.PCL.Batch.Visitors;
    using Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements;
    using Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders;
    using StatementBuilderHost = Atlas.Controls.MVM.Batch.ViewModel.Inspector.StepBuilders.StatementBuilderHost;
    using System;
    using System.Collections.Generic;

    [BatchStatementImpl(Description = "Need to implement Visitor for each statement type")]
    public class StatementViewModelBuilderFactory
    {
        public StatementViewModelBuilderFactory(
            ShowDialogParameter dialogParameter,
            IAtlasController atlas,
            PickControlDelegate pickCallback,
            StatementViewModel selectionStatement,
            Func<IEnumerable<StatementViewModel>> getTopLevelStatements,
            bool isEditing,
            StatementBuilderHost.IStatementBuilderHost host
        )
        {
            this.IsEditing = isEditing;
            this.Host = host;

            this.DialogParameter = dialogParameter;
            this.Atlas = atlas;
            this.PickCallback = pickCallback;
            this.SelectionStatement = selectionStatement;
            this.GetTopLevelStatements = getTopLevelStatements;
        }

        private ShowDialogParameter DialogParameter { get; }
        private bool IsEditing { get; }
        private StatementBuilderHost.IStatementBuilderHost Host { get; }

        private IAtlasController Atlas { get; }
        private PickControlDelegate PickCallback { get; }
        private StatementViewModel SelectionStatement { get; }
        private Func<IEnumerable<StatementViewModel>> GetTopLevelStatements { get; }

        [BatchStatementImpl(Description = "Need to implement Visitor for each statement type")]
        public StatementBuilderBase BuildBuilder(StatementViewModel statement)
        {
            // A null statement yields a null builder rather than an exception, so a caller with no
            // step ends up with no editor.
            StatementBuilderBase ret = null;
            if (statement != null)
            {
                // Each supported view model type needs its own case here; any other type throws an
                // exception naming the type, so a new step type fails at this point until a case
                // is added.
                switch (statement)
                {
                    case UploadStatementViewModel s:
                        ret = this.Visit(s);
                        break;
                    default:
                        throw new Exception("Unexpected statement type: " + statement.GetType().Name);
                }
            }

            return ret;
        }

        /// <summary>
        /// Passes the same view model instance into the new UploadStatementBuilder, together with
        /// the IsEditing flag fixed at construction.
        /// </summary>
        private UploadStatementBuilder Visit(UploadStatementViewModel statement)
        {
            return new UploadStatementBuilder(this.Atlas, statement, this.IsEditing, this.Host);
        }
    }
}
