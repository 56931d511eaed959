using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.ServiceConfig;
using RalsaZo.Atlas.Common.PCL.ServiceType;

namespace RalsaZo.Atlas.Common.PCL
{
    [DataContract(Namespace = "http://www.selviza.com/JetUploader10")]
    [KnownType(typeof(ODataService))]
    public class ServicesLogonDetails
    {
        [DataMember]
        public IList<Service> Services { get; set; }
        
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string MachineUserName { get; set; }
        [DataMember]
        public string MachineUserDomainName { get; set; }
        
        private Dictionary<Guid, LogonCredential> _logonCredentialsDictionary;
        [DataMember]
        public Dictionary<Guid, LogonCredential> LogonCredentialsDictionary
        {
            get
            {
                // Filled lazily because DataContractSerializer skips constructors and may leave
                // this field null, so readers never get null.
                if( _logonCredentialsDictionary == null )
                {
                    _logonCredentialsDictionary = new Dictionary<Guid, LogonCredential>();
                }
                return _logonCredentialsDictionary;
            }
            set
            {
                _logonCredentialsDictionary = value;
            }
        }

        private Dictionary<Guid, LogonCredential> _cloudStorageCredentialsCredentialDictionary;


        [DataMember]
        public Dictionary<Guid, LogonCredential> CloudStorageCredentialsDictionary
        {
            get
            {
                if( _cloudStorageCredentialsCredentialDictionary == null )
                {
                    _cloudStorageCredentialsCredentialDictionary = new Dictionary<Guid, LogonCredential>();
                }
                return _cloudStorageCredentialsCredentialDictionary;
            }
            set
            {
                _cloudStorageCredentialsCredentialDictionary = value;
            }
        }

        public string Domain
        {
            get
            {
                return UserName.Contains("\\") ? UserName.Split('\\')[0] : string.Empty;
            }
        }

        public string UserNameWithoutDomain
        {
            get
            {
                // Returns the text after the first backslash, so "a\b\c" yields only "b". Without
                // a backslash it returns the whole UserName.
                return UserName.Contains("\\") ? UserName.Split('\\')[1] : UserName;
            }
        }
    }
}
