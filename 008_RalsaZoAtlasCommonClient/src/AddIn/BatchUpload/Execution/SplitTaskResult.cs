/*
 * Holds what splitting one upload produced: the resolve result, the split result, and whether a
 * reference error occurred.
 */
using RalsaZo.Atlas.CommonClient.AddIn.Upload;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchUpload.Execution
{
    public class SplitTaskResult
    {
        public bool HasReferenceError { get; set; }

        public ResolveUploadResult ResolveResult { get; set; }

        public Upload.UploadSplitter.SplitResult SplitResult { get; set; }
    }
}
