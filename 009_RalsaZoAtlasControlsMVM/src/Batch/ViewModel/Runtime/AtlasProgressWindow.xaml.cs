/*
 * Hosts the batch progress dialog. Show binds the given progress view model, sizes and centres the
 * window, wires the loaded and closing callbacks, and then blocks in ShowDialog until the window
 * closes. CloseAsync can be called from another thread and runs its restore, activate and close
 * steps on the window's dispatcher.
 */
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Controls.MVM.Common;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Runtime
{
    /// <summary>
    /// Interaction logic for AtlasProgressWindow.xaml
    /// </summary>
    public partial class AtlasProgressWindow : Window, IProgressWindow
    {
        /// <summary>
        /// Set by the Closed handler so that CloseAsync does not call Close on a window that has
        /// already closed.
        /// </summary>
        private bool _isClosed;

        public AtlasProgressWindow()
        {
            InitializeComponent();
        }

        void IProgressWindow.Show(ProgressViewModel progressViewModel, Action loadedAction, Func<bool> canClose)
        {
            DataContext = progressViewModel;
            Topmost = true;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.SizeToContent = SizeToContent.Height;
            this.Title = "Running Batch";
            Width = 400d;
            MinWidth = 400d;
            MinHeight = 150d;

            Loaded += (a,b) => loadedAction();
            // The callback's result becomes e.Cancel, so a true result keeps the window open;
            // every close request, including the one from CloseAsync, passes through it.
            this.Closing += (sender, e) => e.Cancel = canClose();
            Closed += (a,b) => this._isClosed = true;

            // Blocks the calling thread in a nested message loop until the window closes.
            ShowDialog();
        }

        async Task IProgressWindow.CloseAsync()
        {
            if (this.Dispatcher is null)
            {
                await Task.CompletedTask;
                return;
            }

            await this.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    if (this.WindowState == WindowState.Minimized)
                    {
                        this.WindowState = WindowState.Normal;
                    }

                    this.Activate();
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Failed to activate progress window prior to closing.", ex, AtlasEventLog.EventType.Error);
                }
            });

            // Queued after the activation step, so the window is restored and active before it is
            // closed; failures are logged and not passed to the awaiting caller.
            await this.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    if (!this._isClosed)
                    {
                        this.Close();
                    }
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Unexpected error when closing progress window.", ex, AtlasEventLog.EventType.Error);
                }
            });
        }
    }
}
