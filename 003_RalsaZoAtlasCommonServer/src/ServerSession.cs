/*
 * Holds one logged-on user's credentials, copied from a LogonCredential, together with access
 * levels recorded per company and table id. It also builds the client session and license session
 * objects that carry this session's ids.
 */
namespace RalsaZo.Atlas.CommonServer
{
    using RalsaZo.Atlas.Common;
    using RalsaZo.Atlas.Common.Client;
    using RalsaZo.Atlas.Common.LicensingUtilities;
    using RalsaZo.Atlas.Common.PCL;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class ServerSession : Session
    {
        /// <summary>
        /// Copies each credential value once, starts with no rights, and stamps the inactivity time
        /// with the local current time.
        /// </summary>
        public ServerSession(LogonCredential logonCredential)
        {
            _machineUserName = logonCredential.MachineUserName;
            _machineUserDomainName = logonCredential.MachineUserDomainName;
            _username = logonCredential.UserName;
            _password = logonCredential.Password;
            _domain = logonCredential.Domain;
            _clientSessionId = logonCredential.ClientSessionId;
            _userRights = new Dictionary<string, Dictionary<int, int>>();
            LastUpdatedInactivityTimeout = DateTime.Now;
        }

        private readonly string _machineUserName;
        private readonly string _machineUserDomainName;
        private readonly string _username;
        private readonly string _password;
        private readonly string _domain;
        private readonly Dictionary<string, Dictionary<int, int>> _userRights;
        private readonly Guid _clientSessionId;

        public string MachineUserName
        {
            get { return _machineUserName; }
        }

        public string MachineUserDomainName
        {
            get { return _machineUserDomainName; }
        }

        public string Username
        {
            get { return _username; }
        }

        public string Password
        {
            get { return _password; }
        }

        public string Domain
        {
            get { return _domain; }
        }

        /// <summary>
        /// Holds a flag that callers set and read. This class itself never checks it.
        /// </summary>
        public bool Invalid { get; set; }

        public Guid ClientSessionId
        {
            get { return _clientSessionId; }
        }

        /// <summary>
        /// Starts at construction time, and callers may move it forward.
        /// </summary>
        public DateTime LastUpdatedInactivityTimeout { get; set; }

        /// <summary>
        /// Upper-cases the company with the current culture, so "dat" and "DAT" share rights.
        /// Returns null when nothing is recorded for that company and table.
        /// </summary>
        public int? GetUserRights(string company, int tableId)
        {
            company = company.ToUpper();
            int? userRights = null;
            if (_userRights.ContainsKey(company))
            {
                if (_userRights[company].ContainsKey(tableId))
                {
                    userRights = _userRights[company][tableId];
                }
            }

            return userRights;
        }

        /// <summary>
        /// Creates the company's table map on first use and overwrites any earlier access level for
        /// the table.
        /// </summary>
        public void UpdateUserRights(string company, int tableId, int accessLevel)
        {
            company = company.ToUpper();
            if (!_userRights.ContainsKey(company))
            {
                _userRights.Add(company, new Dictionary<int, int>());
            }

            _userRights[company][tableId] = accessLevel;
        }

        /// <summary>
        /// Uses the inherited Id, so the client session shares this session's id.
        /// </summary>
        public ClientSession GenerateClientSession(CultureInfo serverCulture)
        {
            return new ClientSession(Id, serverCulture);
        }

        /// <summary>
        /// Stamps the license session with the local time at the moment of the call.
        /// </summary>
        public LicenseSession GenerateLicenseSession()
        {
            return new LicenseSession(ClientSessionId, MachineUserName, MachineUserDomainName, Id, DateTime.Now);
        }
    }
}
