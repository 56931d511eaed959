/*
 * Declares one WCF operation that runs a server query within a session and returns an
 * IQueryResult.
 */
using System;
using System.ServiceModel;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Contracts.Contract
{
    [ServiceContract]
    public interface IReporting
    {
        [OperationContract]
        IQueryResult RunQuery(Guid sessionId, IServerQuery query);
    }
}
