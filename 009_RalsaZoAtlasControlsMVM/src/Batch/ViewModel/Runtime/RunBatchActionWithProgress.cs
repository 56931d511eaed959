/*
 * Runs a batch action inside an invisible modal window, so the UI thread keeps pumping messages
 * while the batch works. Each event the action yields becomes an update of the runtime view model
 * and of a progress dialog. Run creates the cancellation source and the progress reporter, then
 * hands control to ExecuteBatchActionAsync, which takes the events one at a time and awaits a
 * handler for each before moving to the next. Every handler does its view-model work on the view's
 * dispatcher. A flag guards completion handling so it runs once per instance, whether the batch
 * ends normally, is cancelled or throws.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.Batch.Visitors;
using RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution;
using RalsaZo.Atlas.CommonClient.WPF;
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Runtime
{
    public class RunBatchActionWithProgress
    {
        /// <summary>
        /// Turns a statement into a name and configuration text for the step subtitle.
        /// </summary>
        private BatchStatementDescriptionGenerator StatementDescriptionGenerator { get; }
            = new BatchStatementDescriptionGenerator();

        public RunBatchActionWithProgress(BatchRuntimeViewModel runtime, RunBatchActionDelegate runBatchAction)
        {
            Runtime = runtime;
            RunBatchAction = runBatchAction;
        }

        private BatchRuntimeViewModel Runtime { get; }
        private RunBatchActionDelegate RunBatchAction { get; }

        /// <summary>
        /// Set once completion has been handled and never cleared, so later calls to
        /// OnBatchExecutedAsync on this instance do nothing.
        /// </summary>
        private bool IsBatchCompletedHandled { get; set; }
        /// <summary>
        /// True only while ExecuteBatchActionAsync is awaited in Run; the progress reporter reads
        /// it through the callback passed to it.
        /// </summary>
        private bool IsRunBatchActionRunning { get; set; }
        private IAtlasController Atlas => Runtime.Atlas;

        /// <summary>
        /// Blocks the caller in ShowDialog until actionAsync finishes. The window's Loaded handler
        /// starts the action and closes the window when the action completes or throws, which ends
        /// the nested message loop and lets this method return.
        /// </summary>
        private void RunInMainThreadModal(Func<Task> actionAsync)
        {
            Atlas.View.EnsureSynchronizationContext();

            // Zero opacity, transparency and disabled hit testing keep the window unseen and
            // unclickable while the call is still modal.
            var modalDialog = new Window
            {
                IsHitTestVisible = false, AllowsTransparency = true, Topmost = true,
                Background = System.Windows.Media.Brushes.White,
                SizeToContent = SizeToContent.WidthAndHeight, Content = "Running batch. Please wait.",
                Padding = new Thickness(20), WindowStyle = WindowStyle.None,
                Title = "Running batch. Please wait.", Opacity = 0
            };

            Exception? exception = null;

            // Async void handler; it catches any exception from the action so that the window is
            // still closed rather than left open.
            modalDialog.Loaded += async (_, _) =>
            {
                try
                {
                    await actionAsync();

                    await modalDialog.Dispatcher.InvokeAsync(
                        () => { modalDialog.Close(); });
                }
                catch (Exception)
                {
                    modalDialog.Dispatcher.Invoke(
                        () => { modalDialog.Close(); });
                }
            };

            modalDialog.ShowDialog();

            if (exception != null)
            {
                throw exception;
            }
        }

        public void Run()
        {
            // The source is shared with the progress reporter, which can cancel the token that
            // ExecuteBatchActionAsync passes to the batch action.
            var cancellationTokenSource = new CancellationTokenSource();

            RunInMainThreadModal(async () =>
            {
                try
                {
                    // The lambda tells the reporter whether the batch action has stopped running;
                    // await using disposes the reporter asynchronously once the batch ends,
                    // including on failure.
                    BatchProgressReporter progress = new(Atlas, cancellationTokenSource,
                        () => !IsRunBatchActionRunning);
                    await using (progress)
                    {
                        progress.ShowProgressDialog();

                        using (new BusyCursor())
                        {
                            IsRunBatchActionRunning = true;
                            // Routes status text from the batch runner into the progress subtitle
                            // while the action runs; the finally below unhooks it before the
                            // reporter is disposed.
                            Runtime.BatchRunner.ReportStatus = progress.ReportSubtitle;

                            try
                            {
                                await ExecuteBatchActionAsync(cancellationTokenSource.Token, progress);
                            }
                            finally
                            {
                                IsRunBatchActionRunning = false;
                                Runtime.BatchRunner.ReportStatus = null;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including one from showing the dialog or disposing the
                    // reporter, is logged and shown to the user instead of escaping into the modal
                    // window's handler.
                    string message = Atlas.View.LogError("Failed to execute batch action.", e);
                    Atlas.View.ShowMessage(message, "Run batch failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            });
        }

        /// <summary>
        /// Handles the events one at a time, awaiting each handler on the dispatcher before moving
        /// to the next event.
        /// </summary>
        private async Task ExecuteBatchActionAsync(
            CancellationToken cancellationToken, 
            BatchProgressReporter progress)
        {
            try
            {
                foreach (BatchRunEventArgs eventItem in RunBatchAction(cancellationToken))
                {
                    switch (eventItem.EventType)
                    {
                        case BatchRunEvent.BatchExecuting:
                            await OnBatchExecutingAsync();

                            break;
                        case BatchRunEvent.StatementExecuting: 
                            await OnStatementExecutingAsync(eventItem, progress);

                            break;
                        case BatchRunEvent.StatementExecuted:
                            await OnStatementExecutedAsync(eventItem);

                            break;
                        case BatchRunEvent.BatchExecuted:
                            await OnBatchExecutedAsync(progress);

                            break;
                        case BatchRunEvent.Progress:
                            await OnProgressAsync(eventItem, progress);

                            break;
                        default:
                            // An event type with no handler stops the loop with an exception; the
                            // finally still runs completion.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            finally
            {
                // Runs completion even when the loop throws or stops early, so the runtime is told
                // the batch ended and the dialog shows Completed. If a BatchExecuted event was
                // already handled, the flag makes this call do nothing.
                await OnBatchExecutedAsync(progress);
            }
        }

        private async Task OnProgressAsync(BatchRunEventArgs eventItem, BatchProgressReporter progress)
        {
            // Progress events pass no view model, so the label comes from the statement
            // description or, failing that, from the statement type name.
            await Atlas.View.GetDispatcher().InvokeAsync(() =>
            {
                var statementRun = eventItem.StatementRun;
                
                var stepLabel = GetStatementProgressLabel(
                    Runtime.BatchRunner.BatchTask, statementRun, null,
                    out var currentStepIndex, out var totalStepCount);

                ReportEventStepStatus(progress, eventItem, stepLabel, currentStepIndex, totalStepCount);
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        private async Task OnBatchExecutedAsync(BatchProgressReporter progress)
        {
            if (!IsBatchCompletedHandled)
            {
                await Atlas.View.GetDispatcher().InvokeAsync(
                    () =>
                    {
                        IsBatchCompletedHandled = true;
                        Runtime.OnBatchCompleted(); 
                    });

                // Reported after the runtime update has run on the dispatcher; it fills the bar
                // (100 of 100) and clears the subtitle.
                progress.Report(viewModel =>
                {
                    viewModel.Current = 100;
                    viewModel.Total = 100;
                    viewModel.Label = "Completed.";
                    viewModel.SubtitleCallback = (_, _) => string.Empty;
                });
            }
        }

        private async Task OnStatementExecutedAsync(BatchRunEventArgs eventItem)
        {
            await Atlas.View.GetDispatcher().InvokeAsync(() =>
            {
                var statementRun = eventItem.StatementRun;
                var statementRunViewModel = Runtime.GetStatementViewModel(statementRun);
                Runtime.OnStatementExecuted(statementRunViewModel);
                Runtime.BuildAllStatements();
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        private async Task OnStatementExecutingAsync(BatchRunEventArgs eventItem, BatchProgressReporter progress)
        {
            await Atlas.View.GetDispatcher().InvokeAsync(() =>
            {
                var statementRun = eventItem.StatementRun;
                // The view model is fetched here so that it can serve as a label fallback when the
                // statement has no description.
                var statementRunViewModel = Runtime.GetStatementViewModel(statementRun);
                Runtime.OnStatementExecuting(statementRunViewModel);

                var stepLabel = GetStatementProgressLabel(
                    Runtime.BatchRunner.BatchTask, statementRun, statementRunViewModel,
                    out var currentStepIndex, out var totalStepCount);

                ReportEventStepStatus(progress, eventItem, stepLabel, currentStepIndex, totalStepCount);
            }, System.Windows.Threading.DispatcherPriority.Render);
        }

        private static void ReportEventStepStatus(
            BatchProgressReporter progress, 
            BatchRunEventArgs eventItem,
            string stepLabel, int currentStepIndex, int totalStepCount)
        {
            progress.Report(viewModel =>
            {
                // Current is one less than the step number, so the bar shows the steps before this
                // one: step 3 of 5 gives Current 2, Total 5 and the label "Running 3 of 5".
                viewModel.Current = currentStepIndex - 1;
                viewModel.Total = totalStepCount;
                viewModel.Label = $"Running {currentStepIndex} of {totalStepCount}";

                var subtitle = stepLabel;
            
                // Extra event text is appended to the step label, so "Upload cfg" with text "row
                // 10" becomes "Upload cfg - row 10"; the callback returns this fixed string.
                if (!string.IsNullOrWhiteSpace(eventItem.Text))
                {
                    subtitle = $"{subtitle} - {eventItem.Text}";
                }

                viewModel.SubtitleCallback = (_, _) => subtitle;
            });
        }

        private async Task OnBatchExecutingAsync()
        {
            // Passes the method group so that OnBatchStarting runs on the dispatcher at Render
            // priority, like the other handlers.
            await Atlas.View.GetDispatcher().InvokeAsync(Runtime.OnBatchStarting,
                System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Derives the step number from how many statements have left the Ready state, and builds
        /// a label through a chain of fallbacks.
        /// </summary>
        private string GetStatementProgressLabel(
            BatchTask batchTask, 
            RalsaZo.Atlas.Common.PCL.Batch.Statements.StatementRun statementRun,
            StatementViewModel? statementRunViewModel,
            out int currentStepIndex, out int totalStepCount)
        {
            var statementList = batchTask.GetAllStatementRuns().ToList();
            // Counts the statements no longer Ready and adds one: with 5 statements of which 2
            // have left Ready, the index is 3.
            currentStepIndex = statementList.Count(r => r.GetStatus().State != ExecutionState.Ready) + 1;

            // Clamps so the step number never passes the total: when all 5 have left Ready, the
            // raw value 6 becomes 5; an empty list gives 0 of 0.
            if (currentStepIndex >= statementList.Count)
            {
                currentStepIndex = statementList.Count;
            }

            totalStepCount = statementList.Count;
            var stepLabel = string.Empty;

            if (statementRun?.Statement != null)
            {
                BatchStatementDescription description = StatementDescriptionGenerator.GetLabels(statementRun.Statement);
                if (description != null)
                {
                    // A description with an empty name and configuration yields a single space,
                    // which the whitespace checks below treat as no label.
                    stepLabel = $"{description.Name} {description.Configuration}";
                }
            }
            
            // Fallback order: the description, then the view model label (null for progress
            // events), then the statement's type name, then a fixed text.
            if (string.IsNullOrWhiteSpace(stepLabel) && statementRunViewModel != null)
            {
                stepLabel = statementRunViewModel.Label;
            }
            
            if (string.IsNullOrWhiteSpace(stepLabel))
            {
                if (statementRun?.Statement != null)
                {
                    stepLabel = statementRun.Statement.GetType().Name;
                }
            }

            if (string.IsNullOrWhiteSpace(stepLabel))
            {
                stepLabel = "Batch step";
            }

            return stepLabel;
        }
    }
}
