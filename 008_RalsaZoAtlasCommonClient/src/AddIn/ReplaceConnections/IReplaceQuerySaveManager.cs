using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections
{
    /// <summary>
    /// Persists a query after its connections were renamed.
    /// </summary>
    public interface IReplaceQuerySaveManager
    {
        void SaveQuery(string queryId, ClientQuery clientQuery);

        void SaveUploadQuery(UploadQuery uploadQuery);

        void SaveBatchTask(BatchTask batchTask);
    }
}
