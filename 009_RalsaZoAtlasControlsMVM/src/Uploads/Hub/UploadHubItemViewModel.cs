/*
 * Hub list entry for an upload query, keeping the query and its type next to the title used by the
 * shared hub commands; Query and Type are fixed at construction.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using System;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Hub
{
    public class UploadHubItemViewModel : UploadHubItemViewModelBase
    {   
        public UploadHubItemViewModel(IUploadHubItemCallback callback, string title, UploadQuery uploadQuery, UploadQueryType type) : base(callback)
        {
            Title = title;
            Query = uploadQuery;
            Type = type;
        }

        public UploadQuery Query { get; }
        public UploadQueryType Type { get; }

        /// <summary>
        /// Sample items use Append and have no callback or query.
        /// </summary>
        public static UploadHubItemViewModel CreateSample(string title)
        {
            return new UploadHubItemViewModel(null, title, null, UploadQueryType.Append);
        }
    }
}
