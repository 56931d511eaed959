/*
 * Answers whether the add-in can run a batch statement by dispatching it through a visitor whose
 * overrides return true for supported types.
 */
using RalsaZo.Atlas.Common.PCL.Batch.Visitors;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;

namespace RalsaZo.Atlas.Controls.MVM
{
    [BatchStatementImplAttribute(Description = "Need to implement Visitor for each statement type")]
    public class AddInBatchStatementSupport : StatementVisitorBase<bool>
    {
        /// <summary>
        /// Upload statements always count as supported.
        /// </summary>
        public override bool Visit(UploadStatement statement)
        {
            return true;
        }
        /// <summary>
        /// Other statement types get the base visitor's result.
        /// </summary>
        public bool IsStatementSupported(Statement statement)
        {
            return base.Visit(statement);
        }
    }
}
