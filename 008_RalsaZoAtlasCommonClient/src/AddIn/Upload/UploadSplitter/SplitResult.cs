/*
 * Carries the list of split templates produced by one SplitTask call.
 */
namespace RalsaZo.Atlas.CommonClient.AddIn.Upload.UploadSplitter
{
    using System.Collections.Generic;

    public class SplitResult
    {
        public List<SplitTemplate> SplitItems { get; set; }
    }
}
