/*
 * Tests the process-wide ServerCache by saving it to a stream and restoring it, and tests
 * SessionManagement against LicensingDouble, which the test registers for IManagementService in
 * the service's container. The double writes each validate, reset and remove call as a line into a
 * static list that the test then searches. ServerCache.Instance, Calls and TimeoutReset outlive a
 * single test, so the assertions look for lines holding fresh Guids rather than checking whole
 * list contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.CommonServer;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared.Contract;
using RalsaZo.Atlas.ManagementServiceLibrary.Shared.Proxy;
using Microsoft.Practices.Unity;
using Xunit;

namespace RalsaZo.Atlas.Tests.P001_003
{
    public class ServerCacheTests
    {
        [Fact]
        public void ServerCacheIsSavedAndLoadedAgain()
        {
            // Instance is shared by the whole process, so it is cleared before anything is added.
            var cache = ServerCache.Instance;
            cache.ClearCache();
            cache.AddEntityId("CustTable", 77);
            cache.AddTypeId("AccountNum", 12);
            var stream = new MemoryStream();
            ServerCache.SaveInstanceToStream(stream);

            cache.ClearCache();
            // Clearing after the save shows that the values checked below come from the stream.
            Assert.Null(ServerCache.Instance.GetEntityId("CustTable"));

            // Rewind the stream, or the restore would start reading at the end of what was saved.
            stream.Position = 0;
            ServerCache.RestoreInstanceFromStream(stream);
            Assert.Equal(77, ServerCache.Instance.GetEntityId("CustTable"));
            Assert.Equal("AccountNum", ServerCache.Instance.GetTypeName(12));
        }
    }

    /// <summary>
    /// The licensing side of the management service, as far as session management asks it: it
    /// records the sessions it validates, resets and removes.
    /// </summary>
    public class LicensingDouble : ManagementResilientProxy
    {
        /// <summary>
        /// These fields are static because the test never holds an instance, and the list is locked
        /// because the reset can come from another thread.
        /// </summary>
        public static readonly List<string> Calls = new List<string>();
        /// <summary>
        /// The event is set but never reset, so after the first timeout reset it stays signalled
        /// for the rest of the process.
        /// </summary>
        public static readonly ManualResetEvent TimeoutReset = new ManualResetEvent(false);

        public LicensingDouble(IManagementEvents proxyReference, string licensingServerName, string licensingServerPort,
            string licensingServerSpnIdentity, string domain, string userName, string password, ChannelSecurityMode securityMode, string certSubjectName)
        {
        }

        /// <summary>
        /// Domain and service id are left out of the recorded line.
        /// </summary>
        public override void ValidateSession(string userName, string userDomainName, string serverName, string portNumber, Guid clientSessionId, Guid serviceId)
        {
            lock (Calls) Calls.Add($"validate {userName} {serverName}:{portNumber} {clientSessionId}");
        }

        public override void ResetInactivityTimeout(Guid sessionId)
        {
            lock (Calls) Calls.Add($"reset {sessionId}");
            // The event is signalled after the line is recorded, so a waiter that wakes already
            // finds the line in Calls.
            TimeoutReset.Set();
        }

        public override void RemoveUsers(List<Guid> clientSessionIdList)
        {
            lock (Calls) Calls.Add($"remove {string.Join(",", clientSessionIdList)}");
        }
    }

    public class SessionManagementTests
    {
        private class Service : ServiceBase
        {
            /// <summary>
            /// Port 8201 matches the port given to SessionManagement and the port in the expected
            /// validate line.
            /// </summary>
            public Service(string serviceDir) : base("AtlasTest", "8201", serviceDir)
            {
            }
        }

        [Fact]
        public void SessionsAreValidatedTimedOutAndRemoved()
        {
            var service = new Service(Path.Combine(Path.GetTempPath(), "hC-service-" + Guid.NewGuid()));
            service.Container.RegisterType<IManagementService, LicensingDouble>();
            var sessions = new SessionManagement(service, "8201", service.ServiceId);
            var clientSessionId = Guid.NewGuid();

            // Lookups and logoff take the returned session's Id, while GetValidUsers reports the
            // client session id instead.
            var session = sessions.Logon(new LogonCredential { MachineUserName = "anna", ClientSessionId = clientSessionId });
            Assert.Contains($"validate anna {Environment.MachineName}:8201 {clientSessionId}", LicensingDouble.Calls);
            var serverSession = sessions.GetServerSession(session.Id);
            Assert.Equal(clientSessionId, sessions.GetValidUsers().Single().Id);

            // a session idle for over a minute has its licence time-out reset on the next lookup
            serverSession.LastUpdatedInactivityTimeout = DateTime.Now.AddMinutes(-2);
            // This lookup sees the stale stamp and triggers a reset, and the wait allows up to
            // five seconds for that reset to arrive.
            sessions.GetServerSession(session.Id);
            Assert.True(LicensingDouble.TimeoutReset.WaitOne(5000));
            Assert.Contains($"reset {clientSessionId}", LicensingDouble.Calls);

            sessions.Logoff(session.Id, true);
            Assert.Contains($"remove {clientSessionId}", LicensingDouble.Calls);
            Assert.Empty(sessions.GetValidUsers());
            // After logoff the server session is unknown, so a lookup throws.
            Assert.Throws<FaultException<ExceptionDetail>>(() => sessions.GetServerSession(session.Id));

            // A second logon of one client replaces its session and keeps its licence.
            var other = Guid.NewGuid();
            sessions.Logon(new LogonCredential { MachineUserName = "bo", ClientSessionId = other });
            sessions.Logon(new LogonCredential { MachineUserName = "bo", ClientSessionId = other });
            Assert.Equal(other, sessions.GetValidUsers().Single().Id);
            Assert.DoesNotContain($"remove {other}", LicensingDouble.Calls);
        }
    }
}
