/*
 * A disposable busy scope brackets the work. The other members check connections, look up entities
 * and send the rows, which returns transaction logs. Those logs and the data can then be turned
 * into template text and written into a named control.
 */
using System;
using System.Collections.Generic;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.Upload
{
    /// <summary>
    /// What AddInUploadLogic needs from the add-in: the document, metadata and the upload service.
    /// </summary>
    public interface IAddInUploadLogicHost
    {
        IDisposable CreateAddInBusyScope();

        void SetTextContent(string controlName, string text);

        Entity EntityByName(string connectionName, string tableName);

        string ResolveUploadTemplate(UploadQuery uploadQuery, List<IQueryResult> uploadData, List<TransactionLog> uploadTransactionLogs);

        bool IsConnectionExists(string connectionName);

        IList<TransactionLog> UploadData(UploadQuery uploadQuery, List<IQueryResult> uploadData);
    }
}
