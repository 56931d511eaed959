/*
 * Wraps a WCF client for the Atlas client service, reached over a named pipe, and offers the same
 * IAtlasClientService operations by forwarding each one to the inner Proxy. The constructor and
 * the fault handler both run InitClient. On its first run InitClient asks the service for its
 * connection settings through a short-lived client, caches them in _connectionSettings, and then
 * builds the working client from them. Most operations catch a CommunicationException, log it, ask
 * IsLoggedOn and call once more, throwing LoginRequiredException when no session is reported. A
 * few retry without that check, some do not catch at all, and a failure on the second call is not
 * caught here, so it reaches the caller.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.ServiceModel;
using System.ServiceModel.Channels;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Client;
using RalsaZo.Atlas.Common.Config;
using RalsaZo.Atlas.Common.Exceptions;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Client;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.LicensingUtilities;
using RalsaZo.Atlas.Common.Metadata;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel.Description;
using RalsaZo.Atlas.Common.PCL.ServiceType;
using RalsaZo.Atlas.Contracts.Contract;
using RalsaZo.Atlas.Contracts.Proxy;
using RalsaZo.Atlas.Common.CustomWCFAttributes;
using ClientConfig = RalsaZo.Atlas.Common.Config.ClientConfig;

namespace RalsaZo.Atlas.Client.Shared.Proxy
{
    /// <summary>
    /// Every member shown reaches the service through the Proxy property of the ResilientProxy
    /// base. This class adds the pipe setup, the single retry on communication errors and the
    /// event-log writes around those calls.
    /// </summary>
    public class ClientServiceResilientProxy : ResilientProxy<AtlasClientServiceClient, IAtlasClientService>,
        IAtlasClientService
    {
        /// <summary>
        /// Filled by the first InitClient run and reused on every later run. A rebuild after a
        /// fault therefore skips the bootstrap client and keeps the same binding values and
        /// operation timeout.
        /// </summary>
        private ConnectionSettings _connectionSettings;

        /// <summary>
        /// Logged together with the caught exception just before each retry in the catch blocks.
        /// </summary>
        private const string RECOVERY_MESSAGE =
            @"Trying to recover from a communication error/faulted state connection.";

        /// <summary>
        /// Backing cache for the ClientConfig property. It stays null until that property is first
        /// read, and HandleFaultedInstance does not clear it.
        /// </summary>
        private ClientConfig _clientConfig;
        /// <summary>
        /// Starts as true and nothing in this class changes it, so all three WriteLog helpers write
        /// whenever they are called.
        /// </summary>
        private bool IsEnableLogging { get; set; } = true;

        /// <summary>
        /// A new instance has no cached settings, so construction always makes the bootstrap round
        /// trip described in InitClient. If the service cannot be reached, the exception from that
        /// call leaves the constructor.
        /// </summary>
        public ClientServiceResilientProxy()
        {
            InitClient();
        }

        /// <summary>
        /// Closes the current client through the base implementation and builds a fresh one.
        /// Because _connectionSettings is already set by then, InitClient goes straight to the
        /// working client without asking for settings again.
        /// </summary>
        protected override void HandleFaultedInstance()
        {
            base.CloseProxy();
            InitClient();
        }

        /// <summary>
        /// Order matters here. The settings must exist before the working binding is built, and the
        /// serializer limit must be applied before InnerChannel is read. The operation timeout is
        /// set on the opened channel, and ShieldInstance is called last, on the finished client.
        /// </summary>
        private void InitClient()
        {
            // Read once, so the log message and both clients use the same pipe address even though
            // the property recomputes it on each read.
            var serviceUri = ServiceUri;

            var initMessage =
                $@"{MachineInfo.GetUserName()}:RalsaZo.Atlas.Client.InitClient: Consuming Service '{serviceUri}'";
            WriteLog(initMessage);

            // Bootstrap path, taken only while no settings are cached. A temporary client with a
            // 10-second receive timeout asks the service which settings the real binding should
            // use.
            if (_connectionSettings == null)
            {
                Proxy = new AtlasClientServiceClient(
                    ClientService.NamedPipeBinding(new ConnectionSettings()
                    {
                        ReceiveTimeout = new TimeSpan(0, 0, 10)
                    }),
                    new EndpointAddress(serviceUri));
                // The reply becomes this instance's cached settings. If this call fails, the
                // exception leaves InitClient with the temporary client still assigned to Proxy
                // and no working client built.
                _connectionSettings = Proxy.GetConnectionSettings();
                // Closes the temporary client through the base implementation, not through this
                // class's override, before Proxy is reassigned below.
                base.CloseProxy();
            }

            // Builds the working client from the cached settings and the same pipe address.
            Proxy = new AtlasClientServiceClient(ClientService.NamedPipeBinding(_connectionSettings),
                new EndpointAddress(serviceUri));
            // This raises the serializer's object-graph limit on the channel factory. Large query
            // results and uploads need it, and it must be applied before InnerChannel is first
            // read, because reading it opens the factory.
            DataContractSerializerBehavior.ApplyMaxItemsInObjectGraphBehavior(
                Proxy.ChannelFactory);
            // Each operation on this channel is limited to the MaxOperationTimeout taken from the
            // settings the service returned.
            Proxy.InnerChannel.OperationTimeout = _connectionSettings.MaxOperationTimeout;
            // Runs the inherited ShieldInstance on the fully configured client.
            ShieldInstance();
        }

        /// <summary>
        /// Recomputed on each read by filling the Constants.PIPENAME format with the value returned
        /// by MachineInfo.GenerateHash().
        /// </summary>
        private static string ServiceUri => string.Format(Constants.PIPENAME, MachineInfo.GenerateHash());

        /// <summary>
        /// Checks the local process list for either exact name and does not contact the pipe. The
        /// list is read a second time only when no RalsaZo.Atlas.Client process is found. Equals
        /// here is ordinal and case-sensitive, so any other spelling counts as not running.
        /// </summary>
        public bool IsEndPointRunning()
        {
            if (!Process.GetProcesses().Any(p => p.ProcessName.Equals("RalsaZo.Atlas.Client")))
                return Process.GetProcesses().Any(p => p.ProcessName.Equals("RalsaZo.Atlas.Client.vshost"));
            else return true;
        }

        #region Methods

        /// <summary>
        /// Retries once after logging, without the logon check the data operations use. A second
        /// failure propagates as a communication error.
        /// </summary>
        public ConnectionSettings GetConnectionSettings()
        {
            try
            {
                return Proxy.GetConnectionSettings();
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                return Proxy.GetConnectionSettings();
            }
        }

        /// <summary>
        /// Shows the pattern most operations here follow. On a CommunicationException the error is
        /// logged and Proxy.IsLoggedOn is asked. The original call is repeated only when that
        /// returns true; otherwise LoginRequiredException replaces the communication error. If
        /// IsLoggedOn itself throws, that exception escapes instead.
        /// </summary>
        public DateTime GetSystemDate(string connectionName)
        {
            try
            {
                return Proxy.GetSystemDate(connectionName);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetSystemDate(connectionName);
                }

                // The caught communication exception is not attached to the new exception, so its
                // details survive only in the event-log entry written above.
                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Same logon-checked single retry, with both arguments passed again unchanged.
        /// </summary>
        public IQueryResult GetDateInterval(string connectionName, string dataAreaId)
        {
            try
            {
                return Proxy.GetDateInterval(connectionName, dataAreaId);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetDateInterval(connectionName, dataAreaId);
                }

                throw new LoginRequiredException();
            }
        }

        public IQueryResult GetDateIntervalWithNewSystemDate(string connectionName, string dataAreaId, DateTime systemDate)
        {
            try
            {
                return Proxy.GetDateIntervalWithNewSystemDate(connectionName, dataAreaId, systemDate);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetDateIntervalWithNewSystemDate(connectionName, dataAreaId, systemDate);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// A void version of the same pattern. Setting the date twice sends the same value both
        /// times.
        /// </summary>
        public void SetSystemDate(string connectionName, DateTime systemDate)
        {
            try
            {
                Proxy.SetSystemDate(connectionName, systemDate);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    Proxy.SetSystemDate(connectionName, systemDate);
                    // Without this return, control would fall through to the
                    // LoginRequiredException even after a successful retry.
                    return;
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// The EndpointNotFoundException clause has to precede the CommunicationException clause
        /// because it derives from it; with the order swapped the compiler rejects the later
        /// clause. Other methods call Proxy.IsLoggedOn directly, so this handling does not apply to
        /// their logon checks.
        /// </summary>
        public bool IsLoggedOn()
        {
            try
            {
                return Proxy.IsLoggedOn();
            }
            catch (EndpointNotFoundException exception)
            {
                // A missing endpoint is logged and reported as not logged on rather than thrown.
                WriteLog(exception);
                return false;
            }
            catch (CommunicationException exception)
            {
                // Other communication errors get one retry with no logon check, because this call
                // is itself the check. A second failure propagates to the caller.
                WriteLog(RECOVERY_MESSAGE, exception);
                return Proxy.IsLoggedOn();
            }
        }

        /// <summary>
        /// Retries once without a logon check, so logging off never produces LoginRequiredException
        /// here.
        /// </summary>
        public void Logoff()
        {
            try
            {
                Proxy.Logoff();
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                Proxy.Logoff();
            }
        }

        public bool LogoffServerServiceConnection(Guid serviceId)
        {
            // The false default is never returned on its own: one of the two calls assigns it, or
            // an exception leaves the method.
            var returnValue = false;
            try
            {
                returnValue = Proxy.LogoffServerServiceConnection(serviceId);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                returnValue = Proxy.LogoffServerServiceConnection(serviceId);
            }

            return returnValue;
        }

        /// <summary>
        /// Ends the client without throwing. A closed or closing client is left alone, a failing
        /// Close falls back to Abort, and any error from Abort is discarded. If Proxy is null,
        /// reading State throws, the outer catch takes it, and the null-conditional Abort does
        /// nothing. InitClient and HandleFaultedInstance call base.CloseProxy directly, so this
        /// override runs only through the virtual call.
        /// </summary>
        public override void CloseProxy()
        {
            try
            {
                if (Proxy.State == CommunicationState.Closed || Proxy.State == CommunicationState.Closing)
                    return;
                Proxy?.Close();
            }
            catch
            {
                // Abort drops the channel without the closing handshake that Close attempts. It is
                // used when that graceful close fails, for example when the channel is faulted.
                try
                {
                    Proxy?.Abort();
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// After the logon check succeeds, the whole list is sent again. Any rows the first call
        /// applied before the error would reach the service twice.
        /// </summary>
        public List<TransactionLog> UploadData(List<IQueryResult> data)
        {
            try
            {
                return Proxy.UploadData(data);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.UploadData(data);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Logon-checked single retry; the same query result is validated a second time.
        /// </summary>
        public TransactionLog PerformClientSideValidation(IQueryResult data)
        {
            try
            {
                return Proxy.PerformClientSideValidation(data);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.PerformClientSideValidation(data);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// The enumValue list is resent as is on the retry.
        /// </summary>
        public List<int> ResolveEnum(string connectionName, List<string> enumValue, string enumType)
        {
            try
            {
                return Proxy.ResolveEnum(connectionName, enumValue, enumType);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.ResolveEnum(connectionName, enumValue, enumType);
                }

                throw new LoginRequiredException();
            }
        }

        public DataPlatform GetDataPlatform(string connectionName)
        {
            try
            {
                return Proxy.GetDataPlatform(connectionName);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetDataPlatform(connectionName);
                }

                throw new LoginRequiredException();
            }
        }

        public string GetDataPlatforms()
        {
            try
            {
                return Proxy.GetDataPlatforms();
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetDataPlatforms();
                }

                throw new LoginRequiredException();
            }
        }

        public string GetServerVersionNumber()
        {
            try
            {
                return Proxy.GetServerVersionNumber();
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetServerVersionNumber();
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Has no catch block, so a communication error reaches the caller directly and nothing is
        /// logged here.
        /// </summary>
        public License GetLicense()
        {
            return Proxy.GetLicense();
        }

        public string GetShortDatePattern(string connectionName)
        {
            try
            {
                return Proxy.GetShortDatePattern(connectionName);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetShortDatePattern(connectionName);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Virtual. Like LogonService below, it forwards without catching, so a failed logon is
        /// neither retried nor logged by this class.
        /// </summary>
        public virtual Dictionary<Guid, LogonResult> Logon(CultureInfo locale,
            ApplicationConfig applicationConfig,
            ClientConfig clientConfig)
        {
            return Proxy.Logon(locale, applicationConfig, clientConfig);
        }

        public LogonResult LogonService(Service service, ServicesLogonDetails servicesLogonDetails)
        {
            return Proxy.LogonService(service, servicesLogonDetails);
        }

        /// <summary>
        /// This method and the two config getters plus GetDataConnection below retry once without a
        /// logon check. A second failure therefore surfaces as a communication error, never as
        /// LoginRequiredException.
        /// </summary>
        public IList<Service> DataConnections()
        {
            try
            {
                return Proxy.DataConnections();
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                return Proxy.DataConnections();
            }
        }

        public ClientConfig GetClientConfig()
        {
            try
            {
                return Proxy.GetClientConfig();
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                return Proxy.GetClientConfig();
            }
        }

        /// <summary>
        /// Lazy cache: the first read calls GetClientConfig and keeps the result for the life of
        /// this instance, so later changes on the service are not seen through this property. A
        /// null result is not kept, so each read then asks the service again.
        /// </summary>
        public ClientConfig ClientConfig => _clientConfig ?? (_clientConfig = GetClientConfig());

        public ApplicationConfig GetApplicationConfig()
        {
            try
            {
                return Proxy.GetApplicationConfig();
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                return Proxy.GetApplicationConfig();
            }
        }

        public Service GetDataConnection(string connectionName)
        {
            try
            {
                return Proxy.GetDataConnection(connectionName);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                return Proxy.GetDataConnection(connectionName);
            }
        }

        /// <summary>
        /// Forwards without any catch or logging.
        /// </summary>
        public string GetAtlasRibbonText()
        {
            return Proxy.GetAtlasRibbonText();
        }

        /// <summary>
        /// A retried batch resends every query and formula, so work done by a first call that
        /// failed only on the way back is repeated.
        /// </summary>
        public IList<RunQueryResult> RunFormulaBatch(IList<IUnionQuery> queries, IList<string> formulas)
        {
            try
            {
                return Proxy.RunFormulaBatch(queries, formulas);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.RunFormulaBatch(queries, formulas);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// The null default is passed straight through. No retry or logging wrapper is applied.
        /// </summary>
        public string UserLanguage(string userLanguage = null)
        {
            return Proxy.UserLanguage(userLanguage);
        }

        #region Metadata

        public string GetLabelByLanguage(string labelIdentifier, string language)
        {
            try
            {
                return Proxy.GetLabelByLanguage(labelIdentifier, language);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetLabelByLanguage(labelIdentifier, language);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Passes a null connection name to the three-argument overload, which carries the retry
        /// handling.
        /// </summary>
        public Dictionary<string, string> GetLabelsByLanguage(List<string> labelIdentifier, string language)
        {
            return GetLabelsByLanguage(null, labelIdentifier, language);
        }

        public Dictionary<string, string> GetLabelsByLanguage(string connectionName, List<string> labelIdentifier, string language)
        {
            try
            {
                return Proxy.GetLabelsByLanguage(connectionName, labelIdentifier, language);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.GetLabelsByLanguage(connectionName, labelIdentifier, language);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Logon-checked single retry; the query and formula are evaluated again on the second
        /// call.
        /// </summary>
        public double BalanceUnion(IUnionQuery query, string formula)
        {
            try
            {
                return Proxy.BalanceUnion(query, formula);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.BalanceUnion(query, formula);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// Same pattern as RunQuery below, with resolveEnum passed unchanged to both attempts.
        /// </summary>
        public IQueryResult RunUnionQuery(IUnionQuery query, bool resolveEnum)
        {
            try
            {
                return Proxy.RunUnionQuery(query, resolveEnum);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.RunUnionQuery(query, resolveEnum);
                }

                throw new LoginRequiredException();
            }
        }

        public IQueryResult RunQuery(IMasterQuery query, bool resolveEnum)
        {
            try
            {
                return Proxy.RunQuery(query, resolveEnum);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.RunQuery(query, resolveEnum);
                }

                throw new LoginRequiredException();
            }
        }



        /// <summary>
        /// The metadata lookups from here to EntityByName all use the logon-checked single retry
        /// and pass their arguments through unchanged.
        /// </summary>
        public List<Entity> EntityList(string connectionName)
        {
            try
            {
                return Proxy.EntityList(connectionName);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.EntityList(connectionName);
                }

                throw new LoginRequiredException();
            }
        }

        public List<Entity> EntitySearch(string connectionName, string criteria)
        {
            try
            {
                return Proxy.EntitySearch(connectionName, criteria);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.EntitySearch(connectionName, criteria);
                }

                throw new LoginRequiredException();
            }
        }

        public List<Entity> EnumList(string connectionName)
        {
            try
            {
                return Proxy.EnumList(connectionName);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.EnumList(connectionName);
                }

                throw new LoginRequiredException();
            }
        }

        public List<Entity> ExtendedDataTypesList(string connectionName)
        {
            try
            {
                return Proxy.ExtendedDataTypesList(connectionName);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.ExtendedDataTypesList(connectionName);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// The refresh flag is sent as given on both attempts, so a retried refresh asks the
        /// service to refresh twice.
        /// </summary>
        public Entity Entity(string connectionName, string tableName, bool refresh)
        {
            try
            {
                return Proxy.Entity(connectionName, tableName, refresh);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.Entity(connectionName, tableName, refresh);
                }

                throw new LoginRequiredException();
            }
        }

        public Entity Enum(string connectionName, int enumId)
        {
            try
            {
                return Proxy.Enum(connectionName, enumId);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.Enum(connectionName, enumId);
                }

                throw new LoginRequiredException();
            }
        }

        public Entity ExtendedDataType(string connectionName, int edtId)
        {
            try
            {
                return Proxy.ExtendedDataType(connectionName, edtId);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.ExtendedDataType(connectionName, edtId);
                }

                throw new LoginRequiredException();
            }
        }

        public Entity View(string connectionName, string viewName, bool refresh)
        {
            try
            {
                return Proxy.View(connectionName, viewName, refresh);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.View(connectionName, viewName, refresh);
                }

                throw new LoginRequiredException();
            }
        }

        public Entity MainTable(string connectionName, string tableName, string fieldName)
        {
            try
            {
                return Proxy.MainTable(connectionName, tableName, fieldName);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.MainTable(connectionName, tableName, fieldName);
                }

                throw new LoginRequiredException();
            }
        }

        public string FieldNameToLabel(string connectionName, DataSource dataSource, string fieldName)
        {
            try
            {
                return Proxy.FieldNameToLabel(connectionName, dataSource, fieldName);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.FieldNameToLabel(connectionName, dataSource, fieldName);
                }

                throw new LoginRequiredException();
            }
        }

        public string FieldNameToType(string connectionName, DataSource dataSource, string fieldName)
        {
            try
            {
                return Proxy.FieldNameToType(connectionName, dataSource, fieldName);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.FieldNameToType(connectionName, dataSource, fieldName);
                }

                throw new LoginRequiredException();
            }
        }

        public int EnumNameToId(string connectionName, string enumName)
        {
            try
            {
                return Proxy.EnumNameToId(connectionName, enumName);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.EnumNameToId(connectionName, enumName);
                }

                throw new LoginRequiredException();
            }
        }

        public int EnumValueNameToId(string connectionName, string enumName, string enumValueName)
        {
            try
            {
                return Proxy.EnumValueNameToId(connectionName, enumName, enumValueName);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.EnumValueNameToId(connectionName, enumName, enumValueName);
                }

                throw new LoginRequiredException();
            }
        }

        public int TypeNameToId(string connectionName, string typeName)
        {
            try
            {
                return Proxy.TypeNameToId(connectionName, typeName);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.TypeNameToId(connectionName, typeName);
                }

                throw new LoginRequiredException();
            }
        }

        /// <summary>
        /// The search criteria and language are resent unchanged on the retry.
        /// </summary>
        public Dictionary<string, string> LabelSearch(string connectionName, string language, string searchCriteria)
        {
            try
            {
                return Proxy.LabelSearch(connectionName, language, searchCriteria);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.LabelSearch(connectionName, language, searchCriteria);
                }

                throw new LoginRequiredException();
            }
        }

        public Entity EntityDataSourceGet(string connectionName, DataSource dataSource)
        {
            // Has the same outcome as the return-based methods: aot is set by one of the two
            // calls, or the method leaves through an exception, so null is returned only if the
            // service itself returns null.
            Entity aot = null;
            try
            {
                aot = Proxy.EntityDataSourceGet(connectionName, dataSource);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    aot = Proxy.EntityDataSourceGet(connectionName, dataSource);
                }
                else
                {
                    throw new LoginRequiredException();
                }
            }

            return aot;
        }

        public Entity EntityByName(string connectionName, string aotName)
        {
            try
            {
                return Proxy.EntityByName(connectionName, aotName);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.EntityByName(connectionName, aotName);
                }

                throw new LoginRequiredException();
            }
        }

        #endregion
        /// <summary>
        /// Logon-checked single retry; both unionQuery and formula are sent a second time once
        /// IsLoggedOn returns true.
        /// </summary>
        public string TableUnion(IUnionQuery unionQuery, string formula)
        {
            try
            {
                return Proxy.TableUnion(unionQuery, formula);
            }
            catch (CommunicationException exception)
            {
                WriteLog(RECOVERY_MESSAGE, exception);
                if (Proxy.IsLoggedOn())
                {
                    return Proxy.TableUnion(unionQuery, formula);
                }
                throw new LoginRequiredException();
            }
        }

        #endregion
        /// <summary>
        /// Writes the message and exception through AtlasEventLog when IsEnableLogging is true.
        /// Every recovery path in this class uses this overload with RECOVERY_MESSAGE.
        /// </summary>
        private void WriteLog(string message, Exception exception)
        {
            if (IsEnableLogging)
                AtlasEventLog.Write(message, exception);
        }

        /// <summary>
        /// Used only for the endpoint-not-found case in IsLoggedOn. MethodBase.GetCurrentMethod()
        /// is evaluated inside this helper, so the name recorded is WriteLog, not the calling
        /// method.
        /// </summary>
        private void WriteLog(Exception exception)
        {
            if (IsEnableLogging)
                AtlasEventLog.Exception(MethodBase.GetCurrentMethod().Name, exception);
        }

        /// <summary>
        /// Used only by InitClient, to record the current user name and the pipe address being
        /// consumed.
        /// </summary>
        private void WriteLog(string message)
        {
            if (IsEnableLogging)
                AtlasEventLog.Write(message);
        }
    }
}
