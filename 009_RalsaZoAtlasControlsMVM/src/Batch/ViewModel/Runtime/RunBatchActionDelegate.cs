/*
 * Runs a batch under a cancellation token and returns BatchRunEventArgs as a sequence for the
 * caller to enumerate.
 */
using System.Collections.Generic;
using RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution;
using System.Threading;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Runtime
{
	public delegate IEnumerable<BatchRunEventArgs> RunBatchActionDelegate(CancellationToken cancelToken);
}
