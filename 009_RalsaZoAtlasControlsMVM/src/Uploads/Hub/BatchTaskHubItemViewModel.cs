/*
 * Hub list entry for a batch task, holding the task next to the title that the shared hub commands
 * work with.
 */
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Hub
{
    public class BatchTaskHubItemViewModel : UploadHubItemViewModelBase
    {
        public BatchTaskHubItemViewModel(IUploadHubItemCallback callback, string title, BatchTask batchTask) : base(callback)
        {
            this.Title = title;
            BatchTask = batchTask;
        }

        public BatchTask BatchTask { get; }

        /// <summary>
        /// Sample items have no callback and no task, so their design commands stay disabled.
        /// </summary>
        public static BatchTaskHubItemViewModel CreateSample(string title)
        {
            return new BatchTaskHubItemViewModel(null, title, null);
        }
    }
}
