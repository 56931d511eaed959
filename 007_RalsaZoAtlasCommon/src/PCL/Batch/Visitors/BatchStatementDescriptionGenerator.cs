/*
 * Describes a statement as a name and a configuration by dispatching through the visitor base.
 * Types without their own override reach the base VisitDefault, which throws.
 */
namespace RalsaZo.Atlas.Common.PCL.Batch.Visitors
{
    using RalsaZo.Atlas.Common.PCL.Batch.Statements;

    [BatchStatementImpl(Description = "Need to implement Visitor for each statement type")]
    public class BatchStatementDescriptionGenerator : StatementVisitorBase<BatchStatementDescription>
    {
        public BatchStatementDescription GetLabels(Statement statement)
        {
            return Visit(statement);
        }
        
        private AtlasLabel Instance => AtlasLabel.Instance;

        public override BatchStatementDescription Visit(UploadStatement statement)
        {
            return new BatchStatementDescription(
                Instance.Upload,
                statement.Title);
        }

    }
}
