/*
 * Base visitor that routes a Statement to its typed Visit overload. Subclasses implement each
 * overload and may replace the fallback for unknown types.
 */
namespace RalsaZo.Atlas.Common.PCL.Batch.Visitors
{
    using System;
    using RalsaZo.Atlas.Common.PCL.Batch.Statements;

    public abstract class StatementVisitorBase<T> : IStatementVisitor<T>
    {
        
        public abstract T Visit(UploadStatement statement);

        private IStatementVisitor<T> Visitor => this;
        
        /// <summary>
        /// Explicit interface member that forwards to the protected virtual method, so subclasses
        /// can override the fallback.
        /// </summary>
        T IStatementVisitor<T>.VisitDefault(Statement statement)
        {
            return VisitDefault(statement);
        }
        
        protected virtual T VisitDefault(Statement statement)
        {
            throw new Exception("Unsupported batch statement: " + statement.GetType().Name);
        }
        
        [BatchStatementImpl(Description = "Need condition for each Statement")]
        public T Visit(Statement statement)
        {
            // Only UploadStatement has a typed branch; every other type goes to VisitDefault.
            if (statement is UploadStatement uploadStatement)
            {
                return Visitor.Visit(uploadStatement);
            }

            return Visitor.VisitDefault(statement);
        }
        
        protected StatementVisitorBase()
        {
            
        }
    }
}
