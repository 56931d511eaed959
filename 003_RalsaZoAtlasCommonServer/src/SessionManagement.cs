/*
 * Tracks user sessions for one service and keeps the licensing/management service informed of
 * them. Each session is held in two dictionaries: one keyed by server session id, and one that
 * maps the client session id to a licence session snapshot. Both are changed under SessionsLock.
 * Logon builds a ServerSession, ValidateSession checks it remotely and then records it, and a
 * second session with the same client session id displaces the older one. The logoff methods
 * remove the entries and, when asked, tell the licensing server to release the licence. Every
 * remote call gets a proxy from ServiceBase and closes it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.LicensingUtilities;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.ServiceConfig;
using RalsaZo.Atlas.Contracts.Contract;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared.Contract;
using SecurityMode = RalsaZo.Atlas.Common.PCL.ChannelSecurityMode;

namespace RalsaZo.Atlas.CommonServer
{
    public class SessionManagement : IAdministrativeService,
                                     ICommonServerService
    {
        /// <summary>
        /// Used both as the fault reason and as the inner exception text, so WCF clients see the
        /// same message either way.
        /// </summary>
        private const string INVALID_SESSION_MSG = "Your session is invalid. Please logout and relogin.";
        private readonly ServiceBase _service;
        private readonly string _portNumber;
        private readonly Guid _serviceId;
        /// <summary>
        /// Invoked by MarkUserAsInvalid with the server session id before the session is removed
        /// locally. It is expected to be assigned by the owner before that path runs.
        /// </summary>
        public Action<Guid> ServerLogoffAction { get; set; }
        /// <summary>
        /// Keyed by server session id (ServerSession.Id).
        /// </summary>
        private readonly Dictionary<Guid, ServerSession> _sessions = new Dictionary<Guid, ServerSession>();

        /// <summary>
        /// Keyed by client session id. The value is the licence session generated when the session
        /// was validated. GetValidUsers reports from this map, so it must stay in step with
        /// _sessions.
        /// </summary>
        private Dictionary<Guid, LicenseSession> SessionsByClientSessionId { get; } = new Dictionary<Guid, LicenseSession>();

        /// <summary>
        /// Public so that callers can coordinate with this class. Monitor locks are re-entrant, so
        /// methods that call one another while holding it, such as MarkUserAsInvalid calling
        /// Logoff, do not deadlock on the same thread.
        /// </summary>
        public object SessionsLock { get; } = new object();

        public SessionManagement(ServiceBase service, string portNumber, Guid serviceId)
        {
            _service = service;
            _portNumber = portNumber;
            _serviceId = serviceId;
            // The constructor contacts the management service. Failures are only logged, so
            // construction still succeeds when the service is unreachable.
            SetServiceDetails();
        }

        private void SetServiceDetails()
        {
            var managementService = _service.GetManagementServiceProxy();

            try
            {
                managementService.SetServiceName(_serviceId, _service.GetServiceName());
                // GetServerConfig reads the configuration file again to obtain the SPN identity.
                managementService.SetSpnIdentity(_serviceId, _service.GetServerConfig().SpnIdentity);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Exception(MethodBase.GetCurrentMethod()?.Name, ex);
            }
            finally
            {
                _service.CloseMangementServiceProxy(managementService);
            }
        }

        /// <summary>
        /// The remote check happens before any local change. If it throws, nothing is recorded and
        /// the exception is rethrown after logging.
        /// </summary>
        public void ValidateSession(ServerSession session)
        {
            var managementService = _service.GetManagementServiceProxy();

            try
            {
                ((IServerLicensing)managementService).ValidateSession(session.MachineUserName, session.MachineUserDomainName,
                    Environment.MachineName, _portNumber, session.ClientSessionId, _serviceId);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Exception(MethodBase.GetCurrentMethod()?.Name, ex);
                throw;
            }
            finally
            {
                _service.CloseMangementServiceProxy(managementService);
            }

            lock (SessionsLock)
            {
                // The indexer replaces any earlier entry that has the same server session id.
                _sessions[session.Id] = session;

                if (SessionsByClientSessionId.ContainsKey(session.ClientSessionId))
                {
                    AtlasEventLog.Write("Server session contains duplicate users. Logging " + session.Username +
                                        " off.");
                    // Logoff looks the older session up by its server session id; if that lookup
                    // fails, Logoff only logs it and the Add below can still throw on the
                    // duplicate key. The licence stays, as the new session holds it.
                    Logoff(SessionsByClientSessionId[session.ClientSessionId].ServerSessionId, false);
                }

                SessionsByClientSessionId.Add(session.ClientSessionId, session.GenerateLicenseSession());
            }
        }

        public Session Logon(LogonCredential logonCredential)
        {
            var session = new ServerSession(logonCredential);

            try
            {
                ValidateSession(session);
            }
            catch (FaultException<RalsaZo.Atlas.Common.Exceptions.ServiceNotActivatedFault>)
            {
                // A not-activated fault propagates without cleanup.
                throw;
            }
            catch (Exception)
            {
                // Any other failure releases the client's licence at the licensing server before
                // rethrowing, so a failed logon does not leave a licence held.
                RemoveUserFromLicensingServer(session);
                throw;
            }

            // The returned client session is built with the calling thread's culture.
            return session.GenerateClientSession(Thread.CurrentThread.CurrentCulture);
        }

        /// <summary>
        /// Every failure, including the fault for an unknown id, is logged and swallowed. With
        /// updateManagementService false, the licence stays with the licensing server.
        /// </summary>
        public void Logoff(Guid sessionId, bool updateManagementService)
        {
            try
            {
                // Looking up the session can also trigger the throttled inactivity reset in
                // GetServerSession.
                var session = GetServerSession(sessionId);

                lock (SessionsLock)
                {
                    _sessions.Remove(sessionId);
                    SessionsByClientSessionId.Remove(session.ClientSessionId);
                }

                if (updateManagementService)
                {
                    RemoveUserFromLicensingServer(session);
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to log a user off", ex);
            }
        }

        /// <summary>
        /// Removes the session locally, then asks the licensing server to drop this client's
        /// session for the given service only.
        /// </summary>
        public void LogoffService(Guid sessionId, Guid serviceId)
        {
            try
            {
                var session = GetServerSession(sessionId);

                lock (SessionsLock)
                {
                    // Logoff re-enters SessionsLock on the same thread and already removes both
                    // entries. The removals that follow find nothing left to remove.
                    Logoff(sessionId, false);
                    _sessions.Remove(sessionId);
                    SessionsByClientSessionId.Remove(session.ClientSessionId);
                }

                // Runs outside the lock, so the remote call does not block other session
                // operations.
                RemoveUserServiceSession(session, serviceId);
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to log a user off", ex);
            }
        }

        public void LogoffAllUsers()
        {
            // GetAllServerSessions returns a copy, so Logoff can remove entries from _sessions
            // while this loop runs.
            foreach (var session in GetAllServerSessions())
            {
                Logoff(session.Id, true);
            }
        }

        public ServerSession GetServerSession(Guid sessionId)
        {
            ServerSession session;

            lock (SessionsLock)
            {
                 if (_sessions.ContainsKey(sessionId))
                {
                    session = _sessions[sessionId];
                }
                 else
                 {
                    // An unknown id becomes a typed WCF fault carrying the message, rather than an
                    // unhandled exception.
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(new Exception(INVALID_SESSION_MSG)),
                        new FaultReason(INVALID_SESSION_MSG));
                 }

                if (session != null)
                {
                    // Reset requests are throttled to one per minute per session. For example,
                    // with the last reset at 10:00:00, a call at 10:00:45 sends nothing, while a
                    // call at 10:01:05 sends one and moves the timestamp to 10:01:05.
                    if ((DateTime.Now.Subtract(session.LastUpdatedInactivityTimeout)) > new TimeSpan(0, 1, 0))
                    {
                        // invoke reset inactivity timeout here
                        session.LastUpdatedInactivityTimeout = DateTime.Now;
                        // The timestamp is updated inside the lock before this task starts, so
                        // other callers within the same minute do not start another reset. The
                        // task is not awaited, and any exception from the reset is discarded.
                        Task.Factory.StartNew(() =>
                        {

                            IManagementService managementService = _service.GetManagementServiceProxy();

                            try
                            {
                                ((IServerLicensing)managementService).ResetInactivityTimeout(session.ClientSessionId);
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                _service.CloseMangementServiceProxy(managementService);
                            }
                        });
                    }
                }
            }
            return session;
        }

        public IEnumerable<ServerSession> GetAllServerSessions()
        {
            lock (SessionsLock)
            {
                // A copy is taken under the lock so callers can enumerate it while sessions
                // change.
                return _sessions.Values.ToList();
            }
        }

        /// <summary>
        /// An unknown client session id is ignored. The licensing server is not notified, because
        /// Logoff is passed false.
        /// </summary>
        public void MarkUserAsInvalid(Guid clientSessionId)
        {
            lock (SessionsLock)
            {
                if (SessionsByClientSessionId.ContainsKey(clientSessionId))
                {
                    var session = GetServerSession(SessionsByClientSessionId[clientSessionId].ServerSessionId);
                    ServerLogoffAction(session.Id);
                    Logoff(session.Id, false);
                }
            }
        }

        public List<LicenseSession> GetValidUsers()
        {
            lock (SessionsLock)
            {
                // Returns a copy taken under the lock.
                return SessionsByClientSessionId.Values.ToList();
            }
        }

        public void SetManagementService(string serverName, int port, string snpIdentity)
        {
            throw new NotImplementedException();
        }

        public void SetChannelSecurity(SecurityMode securityMode, string certSubjectName)
        {
            throw new NotImplementedException();
        }

        public void ClearCache()
        {
            throw new NotImplementedException();
        }

        public string GetServiceName()
        {
            throw new NotImplementedException();
        }

        public void UpdateConfig(IServiceConfig config)
        {
            throw new NotImplementedException();
        }

        public IServiceConfig GetServerConfig()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Null or Invalid sessions are skipped. The local licence entry is removed only after the
        /// remote call succeeds. Failures are logged, and the proxy is always closed.
        /// </summary>
        public void RemoveUserServiceSession(ServerSession session, Guid serviceId)
        {
            if (session != null && !session.Invalid)
            {
                var managementService = _service.GetManagementServiceProxy();

                try
                {
                    ((IServerLicensing)managementService).RemoveUsersServiceSession(session.ClientSessionId, serviceId);
                    lock (SessionsLock)
                    {
                        SessionsByClientSessionId.Remove(session.ClientSessionId);
                    }
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Exception(MethodBase.GetCurrentMethod()?.Name, ex);
                }
                finally
                {
                    _service.CloseMangementServiceProxy(managementService);
                }
            }
        }

        /// <summary>
        /// The single client session id is sent to RemoveUsers as a one-element list. As in
        /// RemoveUserServiceSession, the local entry is removed only after the remote call
        /// succeeds, and null or Invalid sessions are skipped.
        /// </summary>
        public void RemoveUserFromLicensingServer(ServerSession session)
        {
            if (session != null && !session.Invalid)
            {
                var managementService = _service.GetManagementServiceProxy();

                try
                {
                    ((IServerLicensing)managementService).RemoveUsers(new List<Guid> { session.ClientSessionId });
                    lock (SessionsLock)
                    {
                        SessionsByClientSessionId.Remove(session.ClientSessionId);
                    }
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Exception(MethodBase.GetCurrentMethod()?.Name, ex);
                }
                finally
                {
                    _service.CloseMangementServiceProxy(managementService);
                }
            }
        }

        public DataPlatform GetDataPlatform()
        {
            throw new NotImplementedException();
        }
    }
}
