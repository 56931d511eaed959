/*
 * Provides the common base for server services: session work is passed to a SessionManagement
 * object built in the constructor, and a few operations have overridable defaults. Metadata,
 * upload, query, label and system-date operations are abstract, so each concrete service supplies
 * them. ClearCache empties the shared ServerCache and deletes this service's cache file.
 */
namespace RalsaZo.Atlas.CommonServer
{
    using RalsaZo.Atlas.Common;
    using RalsaZo.Atlas.Common.LicensingUtilities;
    using RalsaZo.Atlas.Common.Metadata;
    using RalsaZo.Atlas.Common.PCL;
    using RalsaZo.Atlas.Common.PCL.Query;
    using RalsaZo.Atlas.Contracts.Contract;
    using RalsaZo.Atlas.ManagementServiceLibrary.Shared;
    using System;
    using System.Collections.Generic;

    public abstract class ServerServiceBase : ServiceBase, IAtlasServerService, IMetadata, IUpload, IReporting, ICommonServerService
    {
        protected ServerServiceBase()
        {
        }

        /// <summary>
        /// Only this constructor creates the session manager that all session methods call into.
        /// The base constructor runs first, so PortNumber and ServiceId are already available here.
        /// </summary>
        protected ServerServiceBase(string serviceName, string portNumber, string serviceDir, AtlasLogger logger)
            : base(serviceName, portNumber, serviceDir)
        {
            _sessionManagement = new SessionManagement(this, PortNumber, ServiceId);
            // Passes the virtual Logoff to the session manager as its logoff action, so a subclass
            // override is what that action runs.
            _sessionManagement.ServerLogoffAction = Logoff;
            Logger = logger;
        }

        /// <summary>
        /// Set only by the four-argument constructor.
        /// </summary>
        public AtlasLogger Logger { get; }

        /// <summary>
        /// Returns null unless a subclass overrides it.
        /// </summary>
        public virtual Entity View(Guid sessionId, string viewName, bool refresh)
        {
            return null;
        }

        public virtual Entity MainTable(Guid sessionId, string tableName, string fieldName)
        {
            return null;
        }

        /// <summary>
        /// Delegates to the session manager. What counts as invalid and how it is reported depend
        /// on that manager.
        /// </summary>
        protected void ValidateSession(ServerSession session)
        {
            _sessionManagement.ValidateSession(session);
        }

        public virtual Session Logon(LogonCredential logonCredential)
        {
            return _sessionManagement.Logon(logonCredential);
        }

        public virtual void LogoffService(Guid sessionId)
        {
            _sessionManagement.LogoffService(sessionId, ServiceId);
        }

        public void LogoffAllUsers()
        {
            _sessionManagement.LogoffAllUsers();
        }

        /// <summary>
        /// Returns the fixed code "EN-AU" unless overridden.
        /// </summary>
        public virtual string GetDefaultLanguageCode(Guid sessionId)
        {
            return "EN-AU";
        }

        /// <summary>
        /// Returns an empty string when no override supplies a default company.
        /// </summary>
        public virtual string CompanyDefaultGet(Guid sessionId)
        {
            return string.Empty;
        }

        /// <summary>
        /// The default result wraps a newly created, empty ServerQuery.
        /// </summary>
        public virtual IQueryResult GetDateInterval(Guid sessionId, string dataareaId)
        {
            return new QueryResult(new ServerQuery());
        }

        public ServerSession GetServerSession(Guid sessionId)
        {
            return _sessionManagement.GetServerSession(sessionId);
        }

        protected IEnumerable<ServerSession> GetAllServerSessions()
        {
            return _sessionManagement.GetAllServerSessions();
        }

        public override void MarkUserAsInvalid(Guid clientSessionId)
        {
            _sessionManagement.MarkUserAsInvalid(clientSessionId);
        }

        /// <summary>
        /// Exposes the session manager's lock so callers can coordinate with it.
        /// </summary>
        public object SessionsLock
        {
            get { return _sessionManagement.SessionsLock; }
        }


        /// <summary>
        /// Combined with ServiceName to name the file, so a service named "Sales" uses
        /// "Sales.cache" in the data directory.
        /// </summary>
        protected const string CACHE_FILE_EXTENSION = ".cache";

        public override List<LicenseSession> GetValidUsers()
        {
            return _sessionManagement.GetValidUsers();
        }

        /// <summary>
        /// Empties the in-memory cache before touching the file, so a failed delete still leaves
        /// memory cleared. The error is logged and rethrown.
        /// </summary>
        public override void ClearCache()
        {
            ServerCache.Instance.ClearCache();
            string cacheFile = ServiceName + CACHE_FILE_EXTENSION;
            if (AtlasFile.FileExists(cacheFile, AtlasFile.AtlasIOLocation.DataDirectory))
            {
                try
                {
                    AtlasFile.Delete(cacheFile, AtlasFile.AtlasIOLocation.DataDirectory);
                }
                catch (Exception e)
                {
                    AtlasEventLog.Exception(System.Reflection.MethodBase.GetCurrentMethod().Name, e,
                                                AtlasEventLog.EventSource.Framework, AtlasEventLog.EventType.Error);
                    throw;
                }
            }
        }

        private readonly SessionManagement _sessionManagement;

        protected void RemoveUserServiceSession(ServerSession session, Guid serviceId)
        {
            _sessionManagement.RemoveUserServiceSession(session, serviceId);
        }

        protected void RemoveUserFromLicensingServer(ServerSession session)
        {
            _sessionManagement.RemoveUserFromLicensingServer(session);
        }

        /// <summary>
        /// Has an empty body by default. Because it is wired as the session manager's logoff
        /// action, overriding it hooks that action.
        /// </summary>
        public virtual void Logoff(Guid sessionId)
        {
        }

        // The operations below are left to the concrete server service of each data platform.
        public abstract List<Entity> EntityList(Guid sessionId, bool refresh);

        public abstract List<Entity> EnumList(Guid sessionId);

        public abstract List<Entity> ExtendedDataTypesList(Guid sessionId);

        public abstract Entity Entity(Guid sessionId, string tableName, bool refresh);

        public abstract Entity Enum(Guid sessionId, int enumId);

        public abstract Entity ExtendedDataType(Guid sessionId, int edtId);

        public abstract int EnumNameToId(Guid sessionId, string enumName);

        public abstract int EnumValueNameToId(Guid sessionId, string enumName, string enumValueName);

        public abstract int TypeNameToId(Guid sessionId, string typeName);

        public abstract Dictionary<string, string> LabelSearch(Guid sessionId, string language, string searchCriteria);

        public abstract List<TransactionLog> UploadData(Guid sessionId, List<IQueryResult> dataList);

        public abstract IQueryResult RunQuery(Guid sessionId, IServerQuery query);

        public abstract Dictionary<string, string> GetLabelsByLanguage(Guid sessionId, List<string> labelIdentifier, string language);

        public abstract string SharedDataPath();

        public abstract IQueryResult GetDateIntervalWithNewSystemDate(Guid sessionId, string dataareaId, DateTime systemDate);

        public abstract DateTime GetSystemDate(Guid sessionId);

        public abstract void SetSystemDate(Guid sessionId, DateTime systemDate);

        public abstract void SaveServerCache();
    }
}
