/*
 * Client-side WCF proxy for IAtlasClientService, covering logon and logoff, label lookups,
 * metadata queries, query execution, data upload, system dates and configuration reads. Every
 * member except IsEndPointRunning hands its arguments to ClientBase.Channel and returns the
 * server's reply untouched, with no caching, retries or validation on this side. ClientBase opens
 * the channel on the first call if it was not opened earlier, and once the channel faults every
 * later call fails, so a caller that keeps an instance must watch its state. Most operations take
 * a connection name string, which is passed through exactly as given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Client;
using RalsaZo.Atlas.Common.Config;
using RalsaZo.Atlas.Common.LicensingUtilities;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Client;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.PCL.ServiceType;
using RalsaZo.Atlas.Contracts.Contract;

namespace RalsaZo.Atlas.Contracts.Proxy
{
    public class AtlasClientServiceClient : ClientBase<IAtlasClientService>, IAtlasClientService
    {
        /// <summary>
        /// Uses the default client endpoint for this contract from the application configuration
        /// file.
        /// </summary>
        public AtlasClientServiceClient()
        {
        }

        /// <summary>
        /// Selects a named endpoint element from configuration; ClientBase throws if no endpoint
        /// with that name exists for this contract.
        /// </summary>
        public AtlasClientServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }

        /// <summary>
        /// Uses the binding and address as given with no configuration lookup; this is the
        /// (Binding, EndpointAddress) constructor that ResilientProxy looks for when it creates
        /// proxies.
        /// </summary>
        public AtlasClientServiceClient(Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// The locale and both config objects are serialized as given; the Guid-keyed dictionary
        /// that comes back is whatever the server sent, empty or null included.
        /// </summary>
        public Dictionary<Guid, LogonResult> Logon(CultureInfo locale, ApplicationConfig applicationConfig, ClientConfig clientConfig)
        {
            return Channel.Logon(locale, applicationConfig, clientConfig);
        }

        public string GetLabelByLanguage(string labelIdentifier, string language)
        {
            return Channel.GetLabelByLanguage(labelIdentifier, language);
        }

        public Dictionary<string, string> GetLabelsByLanguage(string connectionName, List<string> labelIdentifier, string language)
        {
            return Channel.GetLabelsByLanguage(connectionName, labelIdentifier, language);
        }

        /// <summary>
        /// The formula text travels with the union query and the double is returned exactly as the
        /// server produced it; nothing is parsed or checked here.
        /// </summary>
        public double BalanceUnion(IUnionQuery query, string formula)
        {
            return Channel.BalanceUnion(query, formula);
        }

        /// <summary>
        /// resolveEnum is only forwarded, so how enum values appear in the result is up to the
        /// server. IUnionQuery and IQueryResult are interfaces, so the concrete objects must be
        /// types the contract's serializer knows, or the call fails during serialization.
        /// </summary>
        public IQueryResult RunUnionQuery(IUnionQuery query, bool resolveEnum)
        {
            return Channel.RunUnionQuery(query, resolveEnum);
        }

        public IQueryResult RunQuery(IMasterQuery query, bool resolveEnum)
        {
            return Channel.RunQuery(query, resolveEnum);
        }

        public List<Entity> EntityList(string connectionName)
        {
            return Channel.EntityList(connectionName);
        }

        public List<Entity> EntitySearch(string connectionName, string criteria)
        {
            return Channel.EntitySearch(connectionName, criteria);
        }

        public List<Entity> EnumList(string connectionName)
        {
            return Channel.EnumList(connectionName);
        }

        public List<Entity> ExtendedDataTypesList(string connectionName)
        {
            return Channel.ExtendedDataTypesList(connectionName);
        }

        /// <summary>
        /// The refresh flag goes to the server unchanged; this proxy holds no metadata cache, so
        /// every lookup is a round trip.
        /// </summary>
        public Entity Entity(string connectionName, string tableName, bool refresh)
        {
            return Channel.Entity(connectionName, tableName, refresh);
        }

        public Entity Enum(string connectionName, int enumId)
        {
            return Channel.Enum(connectionName, enumId);
        }

        public Entity ExtendedDataType(string connectionName, int edtId)
        {
            return Channel.ExtendedDataType(connectionName, edtId);
        }

        public Entity View(string connectionName, string viewName, bool refresh)
        {
            return Channel.View(connectionName, viewName, refresh);
        }

        public Entity MainTable(string connectionName, string tableName, string fieldName)
        {
            return Channel.MainTable(connectionName, tableName, fieldName);
        }

        public string FieldNameToLabel(string connectionName, DataSource dataSource, string fieldName)
        {
            return Channel.FieldNameToLabel(connectionName, dataSource, fieldName);
        }

        public string FieldNameToType(string connectionName, DataSource dataSource, string fieldName)
        {
            return Channel.FieldNameToType(connectionName, dataSource, fieldName);
        }

        public int EnumNameToId(string connectionName, string enumName)
        {
            return Channel.EnumNameToId(connectionName, enumName);
        }

        public int EnumValueNameToId(string connectionName, string enumName, string enumValueName)
        {
            return Channel.EnumValueNameToId(connectionName, enumName, enumValueName);
        }

        public int TypeNameToId(string connectionName, string typeName)
        {
            return Channel.TypeNameToId(connectionName, typeName);
        }

        public Dictionary<string, string> LabelSearch(string connectionName, string language, string searchCriteria)
        {
            return Channel.LabelSearch(connectionName, language, searchCriteria);
        }

        public Entity EntityDataSourceGet(string connectionName, DataSource dataSource)
        {
            return Channel.EntityDataSourceGet(connectionName, dataSource);
        }

        public Entity EntityByName(string connectionName, string aotName)
        {
            return Channel.EntityByName(connectionName, aotName);
        }

        public string TableUnion(IUnionQuery unionQuery, string formula)
        {
            return Channel.TableUnion(unionQuery, formula);
        }

        public IQueryResult GetDateInterval(string connectionName, string dataAreaId)
        {
            return Channel.GetDateInterval(connectionName, dataAreaId);
        }

        /// <summary>
        /// systemDate is serialized together with its DateTimeKind, so local, UTC and unspecified
        /// values with the same clock time are written differently on the wire.
        /// </summary>
        public IQueryResult GetDateIntervalWithNewSystemDate(string connectionName, string dataAreaId,
            DateTime systemDate)
        {
            return Channel.GetDateIntervalWithNewSystemDate(connectionName, dataAreaId, systemDate);
        }

        public DateTime GetSystemDate(string connectionName)
        {
            return Channel.GetSystemDate(connectionName);
        }

        public void SetSystemDate(string connectionName, DateTime systemDate)
        {
            Channel.SetSystemDate(connectionName, systemDate);
        }

        public bool IsLoggedOn()
        {
            return Channel.IsLoggedOn();
        }

        public void Logoff()
        {
            Channel.Logoff();
        }

        public bool LogoffServerServiceConnection(Guid serviceId)
        {
            return Channel.LogoffServerServiceConnection(serviceId);
        }

        /// <summary>
        /// The whole list is sent as one message, so a large upload is limited by the message size
        /// quotas of the bindings on both ends rather than by anything in this method.
        /// </summary>
        public List<TransactionLog> UploadData(List<IQueryResult> data)
        {
            return Channel.UploadData(data);
        }

        public TransactionLog PerformClientSideValidation(IQueryResult data)
        {
            return Channel.PerformClientSideValidation(data);
        }

        public List<int> ResolveEnum(string connectionName, List<string> enumValue, string enumType)
        {
            return Channel.ResolveEnum(connectionName, enumValue, enumType);
        }

        public DataPlatform GetDataPlatform(string connectionName)
        {
            return Channel.GetDataPlatform(connectionName);
        }

        public string GetDataPlatforms()
        {
            return Channel.GetDataPlatforms();
        }

        public string GetShortDatePattern(string connectionName)
        {
            return Channel.GetShortDatePattern(connectionName);
        }

        public string GetServerVersionNumber()
        {
            return Channel.GetServerVersionNumber();
        }

        public License GetLicense()
        {
            return Channel.GetLicense();
        }

        public IList<Service> DataConnections()
        {
             return Channel.DataConnections();
        }

        public ClientConfig GetClientConfig()
        {
            return Channel.GetClientConfig();
        }

        public ApplicationConfig GetApplicationConfig()
        {
            return Channel.GetApplicationConfig();
        }

        /// <summary>
        /// The null default is compiled only into callers that use this class directly; calls made
        /// through IAtlasClientService use the interface's own default. Either way the value, null
        /// included, reaches the server unchanged.
        /// </summary>
        public string UserLanguage(string userLanguage = null)
        {
            return Channel.UserLanguage(userLanguage);
        }

        /// <summary>
        /// Always throws NotSupportedException without touching the channel, so endpoint liveness
        /// cannot be probed through this proxy; callers reaching it through IAtlasClientService
        /// must expect the exception.
        /// </summary>
        public bool IsEndPointRunning()
        {
            throw new NotSupportedException();
        }

        public ConnectionSettings GetConnectionSettings()
        {
            return Channel.GetConnectionSettings();
        }

        public Service GetDataConnection(string connectionName)
        {
           return Channel.GetDataConnection(connectionName);
        }

        public string GetAtlasRibbonText()
        {
            return Channel.GetAtlasRibbonText();
        }

        /// <summary>
        /// Both lists are sent as separate arguments; nothing here checks that they have the same
        /// length or pairs queries with formulas, so that matching is left to the server.
        /// </summary>
        public IList<RunQueryResult> RunFormulaBatch(IList<IUnionQuery> queries, IList<string> formulas)
        {
            return Channel.RunFormulaBatch(queries, formulas);
        }

        /// <summary>
        /// Returns one LogonResult for the single Service passed in, unlike Logon, which returns a
        /// dictionary of results keyed by Guid.
        /// </summary>
        public LogonResult LogonService(Service service, ServicesLogonDetails servicesLogonDetails)
        {
            return Channel.LogonService(service, servicesLogonDetails);
        }
    }
}
