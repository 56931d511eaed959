/*
 * Turns a batch statement tree into a tree of editable view models through the visitor base.
 * BuildViewModel clones the statement first, so the view models wrap the clone and not the
 * caller's statement, and then visits each node recursively. Only UploadStatement is handled, and
 * it gets the inspector as its ParentHost. Any other statement type reaches VisitDefault and
 * throws NotSupportedException, which aborts the whole build.
 */
using System;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.Batch.Visitors;
using RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Statements;
using RalsaZo.Atlas.Controls.MVM.Common;


namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector
{
    [BatchStatementImpl(Description = "Need to implement Visitor for each statement type")]
    public class StatementViewModelBuilder : StatementVisitorBase<StatementViewModel>
    {
        // Constructors
        public StatementViewModelBuilder(BatchInspectorViewModel inspector)
        {
            this.Inspector = inspector;
        }

        public StatementViewModel BuildViewModel(Statement statement)
        {
            Statement newStatement = statement.Clone();
            var model = InternalBuildViewModel(newStatement);
            return model;
        }

        private StatementViewModel InternalBuildViewModel(Statement statement)
        {
            var model = base.Visit(statement);
            // Children are added only when the new model allows nesting; otherwise the statement's
            // children are ignored. The children come from the tree that is already cloned, so
            // they are not cloned again.
            if (model.IsNestingAllowed)
            {
                foreach (var st in statement.Statements)
                {
                    model.Statements.Add(InternalBuildViewModel(st));
                }
            }
            return model;
        }

        // Properties

        private BatchInspectorViewModel Inspector { get; }

        public override StatementViewModel Visit(UploadStatement statement)
        {
            var target = new UploadStatementViewModel(statement)
            {
                ParentHost = Inspector
            };
            return target;
        }

        protected override StatementViewModel VisitDefault(Statement statement)
        {
            throw new NotSupportedException($"Unsupported statement: {statement.GetType().Name}");
        }
    }
}
