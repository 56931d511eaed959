/*
 * Declares one WCF operation that uploads a list of query results within a session and returns a
 * list of TransactionLog entries.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Contracts.Contract
{
    [ServiceContract]
    public interface IUpload
    {
        [OperationContract]
        List<TransactionLog> UploadData(Guid sessionId, List<IQueryResult> dataList);
    }
}
