/*
 * Finds the queries whose connections can be replaced, showing a cancellable progress dialog when
 * the add-in can estimate how many there are. Each query is wrapped so that its distinct
 * connection names are listed. The dialog view model forwards the inner view model's close request
 * as its own event and supplies the fixed window settings used to show it.
 */
namespace RalsaZo.Atlas.Controls.MVM.VerifyConnection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using GalaSoft.MvvmLight.Command;

    public class FindReplaceQueryConnections
    {
        public FindReplaceQueryConnections(IAtlasController atlas)
        {
            this.Atlas = atlas;
        }
        private IAtlasController Atlas { get; }
        /// <summary>
        /// A non-negative estimate takes the progress path. A negative one fetches every query at
        /// once with no dialog, and isCancelled then keeps whatever value the caller passed in.
        /// </summary>
        public List<RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections.IReplaceQueryConnections> Find(ref bool isCancelled)
        {
            bool cancelled = isCancelled;
            List<RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections.IReplaceQueryConnections> queries = new List<RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections.IReplaceQueryConnections>();
            int count = this.Atlas.AtlasAddIn.EstimateReplaceConnectionQueriesCount();
            if (count >= 0)
            {
                cancelled = this.FindWithProgress(count, queries);
            }
            else
            {
                queries = this.Atlas.AtlasAddIn.GetReplaceConnectionQueries().ToList();   
            }

            isCancelled = cancelled;
            return queries;
        }
        /// <summary>
        /// Fills queries in place and returns whether cancellation had been requested by the time
        /// ShowPopup returns. Queries added before a cancel stay in the list.
        /// </summary>
        private bool FindWithProgress(int estimatedCount, List<RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections.IReplaceQueryConnections> queries)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            Controls.MVM.Common.ProgressViewModel progress = new Common.ProgressViewModel();
            progress.Actions.Add(new Common.CommandViewModel()
            {
                Label = "Cancel",
                Command = new RelayCommand(() => cts.Cancel())
            });
            ShowDialogParameter dialogParam = ShowDialogParameter.CreateWindow(progress).SetSize(400, null).SetMinSize(400, 150).CloseOnEscape(false).SetTitle("Processing queries...");
            // isCompleted is set before progress.Close, so the close callback can tell a normal
            // finish from the user closing the window; only the latter cancels.
            bool isCompleted = false;
            dialogParam.CloseAction = () =>
            {
                if (!isCompleted)
                {
                    cts.Cancel();
                }
            };
            dialogParam.LoadedActionAsync = async () =>
            {
                var atlasQueries = this.Atlas.AtlasAddIn.GetReplaceConnectionQueries();
                var stats = Common.ProgressStatusBase.CreateStatus(this.Atlas, estimatedCount);
                progress.Label = "Checking atlas queries...";
                foreach (var query in atlasQueries)
                {
                    // Checked before each add, so cancelling stops at the next query without
                    // adding it.
                    if (cts.IsCancellationRequested)
                    {
                        break;
                    }
                    queries.Add(query);
                    await stats.ReportAsync(progress);
                }
                isCompleted = true;
                progress.Close();
            };
            this.Atlas.View.ShowPopup(dialogParam);
            return cts.IsCancellationRequested;
        }
    }
    public class QueryItem
    {
        public QueryItem(RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections.IReplaceQueryConnections query)
        {
            this.Query = query;
            // Keeps the first occurrence of each connection name, so connections named A, B, A
            // give two items, A then B, each pointing back to this query.
            this.UniqueConnections = this.Query.GetConnections().Select(con => con.Name).Distinct().Select(name => new ConnectionItem(name, this)).ToList();
        }
        public RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections.IReplaceQueryConnections Query { get; }
        public List<ConnectionItem> UniqueConnections { get; }
    }
    public class VerifyConnectionDialogViewModel : IViewModelDialog
    {
        public VerifyConnectionDialogViewModel(VerifyConnectionViewModel verifyConnection)
        {
            this.VerifyConnection = verifyConnection;
            // Overwrites any existing CloseAction, so a close requested by the inner view model
            // raises CloseRequest.
            this.VerifyConnection.CloseAction = this.OnCloseRequest;
        }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        /// <summary>
        /// Builds a new instance on each read, wrapping the sample inner view model.
        /// </summary>
        public static VerifyConnectionDialogViewModel Sample => new VerifyConnectionDialogViewModel(VerifyConnectionViewModel.Sample)
        {
            Title = "Manage data sources",
            Subtitle = "Manage data sources in document"
        };
        public VerifyConnectionViewModel VerifyConnection { get; set; }
        private void OnCloseRequest()
        {
            this.CloseRequest?.Invoke();
        }
        public event Action CloseRequest;

        public ShowDialogParameter GetDialogParameter()
        {
            return new ShowDialogParameter(this)
                .SetTitle(this.Title)
                .SetWidth(400)
                .SetHeight(300)
                .DockBesidePane(false);
        }
    }
}
