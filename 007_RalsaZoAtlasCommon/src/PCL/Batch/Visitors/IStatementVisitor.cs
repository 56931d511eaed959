/*
 * Visitor returning T from each visit, with an overload for UploadStatement and VisitDefault
 * taking a general Statement.
 */
using RalsaZo.Atlas.Common.PCL.Batch.Statements;

namespace RalsaZo.Atlas.Common.PCL.Batch.Visitors
{
    [BatchStatementImpl(Description = "Need Visit() for each Statement")]
    public interface IStatementVisitor<T>
    {
        T Visit(UploadStatement statement);

        T VisitDefault(Statement statement);
    }
}
