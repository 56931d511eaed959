/*
 * Carries a user's logon details, session and service identifiers, remember-me choices and a token
 * cache as a data contract in the shared XML namespace. Every property is marked DataMember, so
 * each one is serialized with its current value. Unset Guid properties travel as Guid.Empty, and
 * unset strings and the byte array travel as null.
 */
using System;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL
{
    [DataContract(Namespace = Constants.XML_NAMESPACE, IsReference = false)]
    public class LogonCredential
    {
        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Domain { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public string MachineUserName { get; set; }

        [DataMember]
        public string MachineUserDomainName { get; set; }

        [DataMember]
        public Guid ClientSessionId { get; set; }

        [DataMember]
        public DataPlatform ServiceDataPlatform { get; set; }

        [DataMember]
        public Guid ServiceId { get; set; }

        [DataMember]
        public bool RememberUserName { get; set; }

        [DataMember]
        public bool RememberPassword { get; set; }

        [DataMember]
        public bool RequireAuth { get; set; }

        [DataMember]
        public byte[] TokenCache { get; set; }
    }
}
