/*
 * Batch statement whose GetStatements yields further IStatement items, so statements can nest.
 */
using System.Collections.Generic;

namespace RalsaZo.Atlas.Common.PCL.Batch.Statements
{
    public interface IStatement
    {
        IEnumerable<IStatement> GetStatements();
    }
}
