/*
 * Holds the management service settings exchanged as a data contract: port, authentication and
 * security flags, inactivity timeout, channel security mode and certificate subject name.
 */
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class ManagementServiceConfig
    {
        private string _certSubjectName;

        [DataMember]
        public int Port { get; set; }

        [DataMember]
        public bool ClientSideAuthentication { get; set; }

        [DataMember]
        public bool DisableSecurity { get; set; }

        [DataMember]
        public double InactivityTimeout { get; set; }

        [DataMember]
        public ChannelSecurityMode SecurityMode { get; set; }

        [DataMember]
        public string CertSubjectName 
        { 
            // A null or never-set value reads as an empty string, so callers and the serializer
            // see "" rather than null.
            get 
            { return _certSubjectName ?? string.Empty; } 

            set { _certSubjectName = value; }
        }
    }
}
