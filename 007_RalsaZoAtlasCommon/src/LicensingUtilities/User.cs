/*
 * Data contract describing a licensed user and, optionally, the server session they are bound to.
 * The three constructors fill different subsets of fields, and any field a constructor skips keeps
 * its default: null strings, Guid.Empty, or DateTime.MinValue for the login time. The
 * DataContractSerializer writes and reads the private [DataMember] fields directly without running
 * a constructor, so readonly fields are restored on deserialization too. Validity is not stored;
 * it is derived from whether a reason for invalidity is present.
 */
using System;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Common.LicensingUtilities
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class User
    {

        #region datamembers

        /// <summary>
        /// user name
        /// </summary>
        [DataMember]
        private readonly string _userName;

        /// <summary>
        /// username@domainname
        /// </summary>
        [DataMember]
        private string _domainName;


        /// <summary>
        /// server name
        /// </summary>
        [DataMember]
        private readonly string _serverName;

        /// <summary>
        /// server port
        /// </summary>
        [DataMember]
        private readonly string _serverPort;

        /// <summary>
        /// login time
        /// </summary>
        [DataMember]
        private readonly DateTime _loginDateTime;

        /// <summary>
        /// license key (product code)
        /// </summary>
        [DataMember]
        readonly string _licenseKey;

        /// <summary>
        /// parcel of characters used to determine what part of JetReports license in valid/invalid.
        /// </summary>
        [DataMember]
        readonly string _reasonForInvalidity;

        /// <summary>
        /// Yes: multiple instances of Excel, No: only one instance of Excel
        /// </summary>
        [DataMember]
        private bool _concurrentUser;

        /// <summary>
        /// Session ID of the calling app (Excel)
        /// </summary>
        [DataMember]
        private readonly Guid _clientSessionId;

        /// <summary>
        /// windows service id           
        /// </summary>
        [DataMember]
        private readonly Guid _serviceId;

        /// <summary>
        /// license expiry from serial number provided by client
        /// </summary>
        [DataMember]
        private DateTime? _expiryDate;

        /// <summary>
        /// Only the second constructor, or deserialization, sets the first name, last name and
        /// email.
        /// </summary>
        [DataMember]
        private string _firstName;

        [DataMember]
        private string _lastName;

        [DataMember]
        private string _email;

        #endregion datamembers


        /// <summary>
        /// This constructor never sets _reasonForInvalidity, so a user built here is always Valid.
        /// It also leaves first name, last name and email null.
        /// </summary>
        public User(string userName, string domainName, string serverName, string serverPort, DateTime loginDateTime, string licenseKey, bool concurrentUser, Guid clientSessionId, Guid serviceId, DateTime? expiryDate = null)
        {
            _userName = userName;
            _domainName = domainName;
            _serverName = serverName;
            _serverPort = serverPort;
            _loginDateTime = loginDateTime;
            _licenseKey = licenseKey;
            _concurrentUser = concurrentUser;
            _clientSessionId = clientSessionId;
            _serviceId = serviceId;
            _expiryDate = expiryDate;
        }

        /// <summary>
        /// This constructor sets no server name, port, login time or session and service ids.
        /// ServerName and ServerPort are null, LoginDateTime is DateTime.MinValue, and both Guids
        /// are Guid.Empty.
        /// </summary>
        public User(string userName, string domainName, string licenseKey, string reasonForInvalidity, bool concurrentUser, DateTime? expiryDate,
                        string firstName, string lastName, string email)
        {
            _userName = userName;
            _domainName = domainName;
            _licenseKey = licenseKey;
            _reasonForInvalidity = reasonForInvalidity;
            _concurrentUser = concurrentUser;
            _expiryDate = expiryDate;
            _firstName = firstName;
            _lastName = lastName;
            _email = email;
        }

        /// <summary>
        /// This sets the same subset as the previous constructor without first name, last name and
        /// email, which stay null.
        /// </summary>
        public User(string userName, string domainName, string licenseKey, string reasonForInvalidity, bool concurrentUser, DateTime? expiryDate)
        {
            _userName = userName;
            _domainName = domainName;
            _licenseKey = licenseKey;
            _reasonForInvalidity = reasonForInvalidity;
            _concurrentUser = concurrentUser;
            _expiryDate = expiryDate;
        }

        public string UserName => _userName;

        public string DomainName => _domainName;

        public string ServerName => _serverName;

        public string ServerPort => _serverPort;

        public DateTime LoginDateTime => _loginDateTime;

        public string LicenseKey => _licenseKey;

        /// <summary>
        /// A null or empty reason means valid. Any text, even a single character, makes the user
        /// invalid.
        /// </summary>
        public bool Valid => string.IsNullOrEmpty(this.ReasonForInvalidity);

        public string ReasonForInvalidity => _reasonForInvalidity;

        public bool ConcurrentUser => this._concurrentUser;

        public DateTime? ExpiryDate => _expiryDate;

        public Guid ClientSessionId => _clientSessionId;

        public Guid ServiceId => _serviceId;

        public string UserNameWithDomain
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.DomainName))
                {
                    string userName = string.Format("{0}@{1}", this.UserName, this.DomainName);
                    return userName;
                }
                return this.UserName;
            }
        }

        public string FirstName => _firstName;

        public string LastName => _lastName;

        public string Email => _email;

        public override string ToString()
        {
            // The string form is the same text as UserNameWithDomain.
            return this.UserNameWithDomain;
        }
    }
}
