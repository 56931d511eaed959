/*
 * Declares the WCF contract that clients call for logon and logoff, label lookup, metadata
 * browsing, query and formula execution, data upload and configuration reads. Unlike the
 * session-keyed server contract, most operations here pick their target by a connection name
 * string, so a caller chooses a data connection on each call rather than passing a session id.
 * Logon yields a Guid-keyed map of results, and LogoffServerServiceConnection takes a Guid service
 * id.
 */
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Client;
using RalsaZo.Atlas.Common.Config;
using RalsaZo.Atlas.Common.Exceptions;
using RalsaZo.Atlas.Common.LicensingUtilities;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Client;
using RalsaZo.Atlas.Common.PCL.ServiceType;
using RalsaZo.Atlas.Common.PCL.Query;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;

namespace RalsaZo.Atlas.Contracts.Contract
{
    /// <summary>
    /// The known types let the data contract serializer send MasterQuery and QueryResult instances
    /// where signatures only declare IMasterQuery or IQueryResult; without them, those
    /// interface-typed values could not be serialized as these classes.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(MasterQuery))]
    [ServiceKnownType(typeof(QueryResult))]
    public interface IAtlasClientService
    {
        /// <summary>
        /// Locale and both configuration objects go in a single call, and one LogonResult comes
        /// back per Guid key. A ServiceConnectionException can reach the caller as a typed fault
        /// rather than a generic one.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceConnectionException))]
        Dictionary<Guid, LogonResult> Logon(CultureInfo locale, ApplicationConfig applicationConfig, ClientConfig clientConfig);

        [OperationContract]
        [FaultContract(typeof(ServiceConnectionException))]
        LogonResult LogonService(Service service, ServicesLogonDetails servicesLogonDetails);

        [OperationContract]
        [FaultContract(typeof(ServiceConnectionException))]
        string GetLabelByLanguage(string labelIdentifier, string language);

        /// <summary>
        /// Takes a list of identifiers and returns a string-to-string map, so many labels come back
        /// in one round trip instead of one GetLabelByLanguage call each.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServiceConnectionException))]
        Dictionary<string, string> GetLabelsByLanguage(string connectionName, List<string> labelIdentifier, string language);

        /// <summary>
        /// Returns a single double for a formula over a union query, while TableUnion takes the
        /// same pair of inputs and returns a string.
        /// </summary>
        [OperationContract]
        double BalanceUnion(IUnionQuery query, string formula);

        /// <summary>
        /// The result is declared as IQueryResult and travels as the registered QueryResult type.
        /// </summary>
        [OperationContract]
        IQueryResult RunUnionQuery(IUnionQuery query, bool resolveEnum);

        [OperationContract]
        IQueryResult RunQuery(IMasterQuery query, bool resolveEnum);

        [OperationContract]
        List<Entity> EntityList(string connectionName);

        [OperationContract]
        List<Entity> EntitySearch(string connectionName, string criteria);

        [OperationContract]
        List<Entity> EnumList(string connectionName);

        [OperationContract]
        List<Entity> ExtendedDataTypesList(string connectionName);

        [OperationContract]
        Entity Entity(string connectionName, string tableName, bool refresh);

        [OperationContract]
        Entity Enum(string connectionName, int enumId);

        [OperationContract]
        Entity ExtendedDataType(string connectionName, int edtId);

        [OperationContract]
        Entity View(string connectionName, string viewName, bool refresh);

        [OperationContract]
        Entity MainTable(string connectionName, string tableName, string fieldName);

        [OperationContract]
        string FieldNameToLabel(string connectionName, DataSource dataSource, string fieldName);

        [OperationContract]
        string FieldNameToType(string connectionName, DataSource dataSource, string fieldName);

        [OperationContract]
        int EnumNameToId(string connectionName, string enumName);

        [OperationContract]
        int EnumValueNameToId(string connectionName, string enumName, string enumValueName);

        [OperationContract]
        int TypeNameToId(string connectionName, string typeName);

        [OperationContract]
        Dictionary<string, string> LabelSearch(string connectionName, string language, string searchCriteria);

        [OperationContract]
        Entity EntityDataSourceGet(string connectionName, DataSource dataSource);

        [OperationContract]
        Entity EntityByName(string connectionName, string aotName);

        [OperationContract]
        string TableUnion(IUnionQuery unionQuery, string formula);

        [OperationContract]
        IQueryResult GetDateInterval(string connectionName, string dataAreaId);

        [OperationContract]
        IQueryResult GetDateIntervalWithNewSystemDate(string connectionName, string dataAreaId, DateTime systemDate);

        [OperationContract]
        DateTime GetSystemDate(string connectionName);

        [OperationContract]
        void SetSystemDate(string connectionName, DateTime systemDate);

        [OperationContract]
        bool IsLoggedOn();

        [OperationContract]
        void Logoff();

        [OperationContract]
        bool LogoffServerServiceConnection(Guid serviceId);

        /// <summary>
        /// UploadData takes a list and returns a list of TransactionLog, while
        /// PerformClientSideValidation takes one IQueryResult and returns a single TransactionLog.
        /// </summary>
        [OperationContract]
        List<TransactionLog> UploadData(List<IQueryResult> data);

        [OperationContract]
        TransactionLog PerformClientSideValidation(IQueryResult data);

        [OperationContract]
        List<int> ResolveEnum(string connectionName, List<string> enumValue, string enumType);

        [OperationContract]
        string GetDataPlatforms();

        [OperationContract]
        DataPlatform GetDataPlatform(string connectionName);

        [OperationContract]
        string GetShortDatePattern(string connectionName);

        [OperationContract]
        string GetServerVersionNumber();

        [OperationContract]
        License GetLicense();

        [OperationContract]
        IList<Service> DataConnections();

        [OperationContract]
        ClientConfig GetClientConfig();

        [OperationContract]
        ApplicationConfig GetApplicationConfig();

        /// <summary>
        /// The null default only helps callers compiled against this interface; a WCF message
        /// carries whatever value the caller actually supplies.
        /// </summary>
        [OperationContract]
        string UserLanguage(string userLanguage = null);

        [OperationContract]
        bool IsEndPointRunning();

        [OperationContract]
        ConnectionSettings GetConnectionSettings();

        [OperationContract]
        Service GetDataConnection(string connectionName);

        [OperationContract]
        string GetAtlasRibbonText();

        /// <summary>
        /// This is the only client operation that declares an ExceptionDetail fault, the type WCF
        /// uses to carry exception information, instead of ServiceConnectionException.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ExceptionDetail))]
        IList<RunQueryResult> RunFormulaBatch(IList<IUnionQuery> queries, IList<string> formulas);
    }
}
