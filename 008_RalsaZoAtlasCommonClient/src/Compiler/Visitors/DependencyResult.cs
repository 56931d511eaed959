/*
 * Carries the column indices found by DependencyEvaluator, built from nothing, from one index or
 * from any sequence of indices.
 */
namespace RalsaZo.Atlas.CommonClient.Compiler.Visitors
{
    using System.Collections.Generic;

    public class DependencyResult : EvalResultBase
    {
        /// <summary>
        /// Public and mutable; the constructors only add to this list and never remove duplicates,
        /// so any deduplication is left to the caller.
        /// </summary>
        public List<int> DependentColumnIndices = new List<int>();

        public DependencyResult()
        {
        }

        public DependencyResult(int index)
        {
            this.DependentColumnIndices.Add(index);
        }

        public DependencyResult(IEnumerable<int> indices)
        {
            // AddRange enumerates the sequence once here, so a lazy LINQ query passed in is fully
            // run at construction.
            this.DependentColumnIndices.AddRange(indices);
        }
    }
}
