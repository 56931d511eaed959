/*
 * Adapts work into an IBatchOperation. The work is either a plain action run once, or a lazily
 * enumerated step sequence with an optional total-count estimate. Run hands back the wrapped
 * sequence, and EstimateRunTotal reports -1 when no estimator was given. Evaluate drains the
 * sequence without reporting progress, stopping early on cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RalsaZo.Atlas.CommonClient.AddIn.BatchOperations;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution
{
    /// <summary>
    /// Decorator for IBatchOperation
    /// </summary>
    public class BatchOperationDecorator : IBatchOperation
    {
        private readonly Func<CancellationToken, IEnumerable<bool>> _execute;
        private readonly Func<CancellationToken, int> _getEstimateRunTotal;

        public BatchOperationDecorator(Action execute)
        {
            // The token is ignored and the action runs on the first MoveNext as one step. No
            // estimator is stored, so EstimateRunTotal returns -1.
            _execute = c => LoopUntilDone();

            IEnumerable<bool> LoopUntilDone()
            {
                execute();
                yield return true;
            }
        }

        public BatchOperationDecorator(Func<CancellationToken, IEnumerable<bool>> execute,
            Func<CancellationToken, int> getEstimateRunTotal)
        {
            _execute = execute;
            _getEstimateRunTotal = getEstimateRunTotal;
        }

        public int EstimateRunTotal(CancellationToken cancelToken)
        {
            return _getEstimateRunTotal?.Invoke(cancelToken) ?? -1;
        }

        public IEnumerable<bool> Run(CancellationToken cancelToken)
        {
            return _execute.Invoke(cancelToken);
        }

        public void Evaluate(CancellationToken cancelToken)
        {
            var loop = Run(cancelToken).GetEnumerator();
            while (loop.MoveNext())
            {
                if (cancelToken.IsCancellationRequested) break;
            }

            loop.Dispose();
        }
    }
}
