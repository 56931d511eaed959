/*
 * Runs the batch progress dialog on its own STA thread with its own dispatcher, while the batch
 * thread drives it. ShowProgressDialog starts the thread and blocks until the window has loaded;
 * the thread queues the dialog setup on its dispatcher and then runs the dispatcher loop, where
 * the modal window lives. Report and ReportSubtitle post updates to that dispatcher, and Cancel
 * signals the shared CancellationTokenSource. DisposeAsync closes the window, waits for the thread
 * and rethrows any exception the thread recorded in ThreadException.
 */
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Controls.MVM.Common;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Runtime
{
    public class BatchProgressReporter
    {
        public BatchProgressReporter(
            IAtlasController atlas,
            CancellationTokenSource cancellationTokenSource,
            Func<bool> canCloseProgress)
        {
            this.Atlas = atlas;
            this.CancellationTokenSource = cancellationTokenSource;
            this.CanCloseProgress = canCloseProgress;
        }

        private IAtlasController Atlas { get; }
        private CancellationTokenSource CancellationTokenSource { get; }
        private ProgressViewModel ProgressViewModel { get; set; }
        private Thread ProgressThread { get; set; }
        private Func<bool> CanCloseProgress { get; set; }
        private bool IsProgressDialogOpen { get; set; }
        private Dispatcher Dispatcher { get; set; }
        public Action<string> ReportSubtitle { get; private set; }

        public void ShowProgressDialog()
        {
            var progressLoadedWaitHandle = new ManualResetEventSlim();

            this.ProgressThread = new Thread(()=>this.ProgressThreadStart(progressLoadedWaitHandle));
            this.ProgressThread.Name = "Atlas Batch Progress Thread";
            this.ProgressThread.SetApartmentState(ApartmentState.STA);
            this.ProgressThread.Start();

            // The handle is set by the window's Loaded handler or by a failure path; if neither
            // happens within 5000 ms, the caller gets an exception while the dialog thread may
            // still be running.
            if (!progressLoadedWaitHandle.Wait(5000))
            {
                throw new Exception("Timed out while waiting for progress dialog window to load.");
            }

            // A failure on the dialog thread also sets the handle, so the failure is checked here
            // and rethrown on the calling thread.
            Exception exception = this.ThreadException;
            if (exception != null)
            {
                AtlasEventLog.Write($"{nameof(ShowProgressDialog)}(): Caught thread exception:{exception.Message}", exception, AtlasEventLog.EventType.Error);
                throw exception;
            }
        }

        private void ProgressThreadStart(ManualResetEventSlim progressLoadedWaitHandle)
        {
            try
            {
                this.Dispatcher = Dispatcher.CurrentDispatcher;
                this.Dispatcher.InvokeAsync(() => 
                {
                    try
                    {
                        // Each subtitle report replaces SubtitleCallback on the dialog thread with
                        // a delegate that ignores its arguments and returns the reported text.
                        this.ReportSubtitle = (state) => this.Dispatcher.InvokeAsync(() => this.ProgressViewModel.SubtitleCallback = (a, b) => state);
                        // Does not return until the dialog closes, because the window is shown
                        // with ShowDialog inside this dispatcher callback.
                        this.ShowProgressDialogModal(progressLoadedWaitHandle);
                    }
                    catch (Exception ex)
                    {
                        this.ThreadException = ex;
                        if (!progressLoadedWaitHandle.IsSet)
                        {
                            // Wakes ShowProgressDialog at once instead of leaving it to time out.
                            progressLoadedWaitHandle.Set();
                        }
                    }
                    finally
                    {
                        // Once the dialog has closed or failed, shutting down the dispatcher ends
                        // Dispatcher.Run below, and with it the thread.
                        this.ShutdownDispatcher();
                    }
                });

                Dispatcher.Run();
            }
            catch (Exception ex)
            {
                this.ThreadException = ex;

                if (!progressLoadedWaitHandle.IsSet)
                {
                    progressLoadedWaitHandle.Set();
                }
            }
            finally
            {
                // Clearing this makes CloseProgressDialogAsync skip the close after the thread has
                // ended.
                this.Dispatcher = null;
            }
        }

        private void ShutdownDispatcher()
        {
            this.Dispatcher?.BeginInvokeShutdown(DispatcherPriority.Normal);
            this.Dispatcher = null;
        }

        private Exception ThreadException { get; set; }
        private IProgressWindow ProgressWindowView { get; set; }

        private void ShowProgressDialogModal(ManualResetEventSlim progressLoadedWaitHandle)
        {
            this.ProgressViewModel = new ProgressViewModel()
            {
                Label = "Initializing...",
            };

            this.ProgressViewModel.Actions.Add(this.CancelProgressCommand);

            this.ProgressWindowView = new AtlasProgressWindow();

            this.ProgressWindowView.Show(this.ProgressViewModel,
                async () =>
                {
                    try
                    {
                        this.IsProgressDialogOpen = true;
                    }
                    catch (Exception ex)
                    {
                        this.ThreadException = ex;
                        await this.CloseProgressDialogAsync();
                    }
                    finally
                    {
                        progressLoadedWaitHandle.Set();
                    }
                }, 
                this.OnProgressDialogClosing);
        }

        /// <summary>
        /// The command can run only until cancellation is requested, so a second click does not
        /// cancel again; the label change happens on the dialog thread that handles the click.
        /// </summary>
        private CommandViewModel CancelProgressCommand =>
            new CommandViewModel
            {
                Label = "Cancel",
                Command = new RelayCommand(() =>
                {
                    this.ProgressViewModel.Label = "Cancelling...";
                    this.CancellationTokenSource.Cancel();
                }, () => !this.CancellationTokenSource.IsCancellationRequested),
            };

        private bool OnProgressDialogClosing()
        {
            // Inverted because the window uses the result as e.Cancel: closing is blocked while
            // CanCloseProgress returns false.
            return !this.CanCloseProgress();
        }

        private async Task CloseProgressDialogAsync()
        {
            if (this.Dispatcher != null && this.IsProgressDialogOpen)
            {
                await this.ProgressWindowView.CloseAsync();
                this.IsProgressDialogOpen = false;
            }
        }

        public void Report(Action<ProgressViewModel> reportCallback)
        {
            // Needs the dialog thread's dispatcher, so it is valid only between ShowProgressDialog
            // returning and the dialog thread ending; the callback runs on that thread at Render
            // priority.
            this.Dispatcher.InvokeAsync(() => reportCallback(this.ProgressViewModel), DispatcherPriority.Render);
        }

        public async Task DisposeAsync()
        {
            await this.CloseProgressDialogAsync();

            // Waits at most 5000 ms for the dialog thread, which exits once the window is allowed
            // to close and the dispatcher shuts down.
            this.ProgressThread?.Join(5000);

            Exception exception = this.ThreadException;
            if (exception != null)
            {
                AtlasEventLog.Write($"{nameof(DisposeAsync)}(): Caught thread exception:{exception.Message}", exception, AtlasEventLog.EventType.Error);
                throw exception;
            }
        }
    }
}
