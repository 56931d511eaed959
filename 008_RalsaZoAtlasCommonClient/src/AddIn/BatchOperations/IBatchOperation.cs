/*
 * Contract for a cancellable batch operation that can estimate a run total, be evaluated, and run
 * as a lazy sequence of flags.
 */
using System.Collections.Generic;
using System.Threading;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchOperations
{
    public interface IBatchOperation
    {
        IEnumerable<bool> Run(CancellationToken cancelToken);

        int EstimateRunTotal(CancellationToken cancelToken);

        void Evaluate(CancellationToken cancelToken);
    }
}
