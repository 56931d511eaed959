/*
 * Declares the server-side WCF contract, which adds its own session, label and date operations to
 * the inherited metadata, upload, reporting and data platform contracts on one endpoint. Logon
 * returns a Session, and most operations here take a Guid session id; SharedDataPath and
 * SaveServerCache take none.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Contracts.Contract
{
    /// <summary>
    /// ServerQuery is registered so that the IServerQuery parameter of RunQuery, inherited from
    /// IReporting, can be sent as that class.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(ServerQuery))]
    [ServiceKnownType(typeof(QueryResult))]
    public interface IAtlasServerService : IMetadata, IUpload, IReporting, ICommonServerService
    {
        /// <summary>
        /// Failures during logon can reach the caller as an ExceptionDetail fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ExceptionDetail))]
        Session Logon(LogonCredential logonCredential);

        [OperationContract]
        void LogoffService(Guid sessionId);

        [OperationContract]
        Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier, string language);

        [OperationContract]
        string GetDefaultLanguageCode(Guid sessionId);

        [OperationContract]
        string CompanyDefaultGet(Guid sessionId);

        [OperationContract]
        string SharedDataPath();

        [OperationContract]
        IQueryResult GetDateInterval(Guid sessionId, string dataareaId);

        [OperationContract]
        IQueryResult GetDateIntervalWithNewSystemDate(Guid sessionId, string dataareaId, DateTime systemDate);

        [OperationContract]
        DateTime GetSystemDate(Guid sessionId);

        [OperationContract]
        void SetSystemDate(Guid sessionId, DateTime systemDate);

        [OperationContract]
        void SaveServerCache();
    }
}
