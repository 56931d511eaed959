/*
 * Adapts the document query manager to the replace-connections save contract by forwarding each
 * save call unchanged, adding no checks or transformation of its own.
 */
namespace RalsaZo.Atlas.Controls.MVM.VerifyConnection
{
    using RalsaZo.Atlas.Common.PCL;
    using RalsaZo.Atlas.Common.PCL.Batch;
    using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
    using RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections;
    using RalsaZo.Atlas.Controls.MVM.DocumentQueryManager;

    public class AddInReplaceQuerySaveManager : IReplaceQuerySaveManager
    {
        /// <summary>
        /// The manager passed here receives every save; nothing is buffered in this class.
        /// </summary>
        public AddInReplaceQuerySaveManager(IDocumentQueryManager documentManager)
        {
            this.DocumentManager = documentManager;
        }
        private IDocumentQueryManager DocumentManager { get; }
        public void SaveQuery(string queryId, ClientQuery clientQuery)
        {
            this.DocumentManager.SaveQuery(queryId, clientQuery);
        }
        public void SaveUploadQuery(UploadQuery uploadQuery)
        {
            this.DocumentManager.SaveUploadQuery(uploadQuery);
        }
        public void SaveBatchTask(BatchTask batchTask)
        {
            this.DocumentManager.SaveBatchTask(batchTask);
        }
    }
}
