/*
 * Implements the query save interface with three methods that ignore their arguments, so a replace
 * pass can run without storing queries, upload queries or batch tasks anywhere.
 */
namespace RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections
{
    using RalsaZo.Atlas.Common.PCL.Batch;
    using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

    public class NullReplaceQuerySaveManager : IReplaceQuerySaveManager
    {
        public void SaveQuery(string queryId, ClientQuery clientQuery)
        {
        }

        public void SaveUploadQuery(UploadQuery uploadQuery)
        {
        }

        public void SaveBatchTask(BatchTask batchTask)
        {
        }
    }
}
