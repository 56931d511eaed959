/*
 * Records a session's user name, domain, server session id and logon time alongside the client
 * session id passed to the Session base. All are fixed at construction and exposed through
 * read-only properties.
 */
using System;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.LicensingUtilities
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class LicenseSession : Session
    {
        /// <summary>
        /// DataMember sits on the private fields, so the data contract takes these field names;
        /// renaming them changes the serialized form.
        /// </summary>
        [DataMember] private readonly string _userName;
        [DataMember] private readonly string _domainName;
        [DataMember] private readonly Guid _serverSessionId;
        [DataMember] private readonly DateTime _logonDateTime;

        public LicenseSession(Guid clientSessionId,
                       string userName,
                       string domainName,
                       Guid serverSessionId,
                       DateTime logonDateTime) : base(clientSessionId)
        {
            _userName = userName;
            _domainName = domainName;
            _serverSessionId = serverSessionId;
            _logonDateTime = logonDateTime;
        }

        public Guid ServerSessionId
        {
            get { return _serverSessionId; }
        }

        public string UserName
        {
            get { return _userName; }
        }

        public string DomainName
        {
            get { return _domainName; }
        }

        public DateTime LogonDateTime
        {
            get { return _logonDateTime; }
        }
    }
}
