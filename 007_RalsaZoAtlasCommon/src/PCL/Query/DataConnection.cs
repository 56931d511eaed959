/*
 * Serializable named connection with a string attribute bag. A connection named LocalDocument
 * counts as local. Names come from a service's instance name or from the local-document factory.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL.ServiceType;

namespace RalsaZo.Atlas.Common.PCL.Query
{
    [DataContract(Namespace = "http://schemas.example/JetUploader10")]
    [KnownType(typeof(DataConnection))]
    public class DataConnection : IDataConnection
    {
        [DataMember]
        private Dictionary<string, string> _attributes = new Dictionary<string, string>();

        public DataConnection()
        {
            
        }

        public DataConnection(Service service)
        {
            Name = service.InstanceName;
        }

        [DataMember]
        private string _name = string.Empty;

        public string Name
        {
            // Deserialization skips initializers, so a null name is replaced by an empty string on
            // first read.
            get { return _name ?? (_name = string.Empty); }
            set { _name = value; }
        }

        public Dictionary<string, string> Attributes
        {
            [DebuggerStepThrough]
            get { return _attributes; }
            [DebuggerStepThrough]
            set { _attributes = value; }
        }

        public static DataConnection CreateLocalDocumentConnection()
        {
            return new DataConnection {Name = "LocalDocument"};
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive, so only the exact name LocalDocument is
        /// local.
        /// </summary>
        public bool IsLocal => Name?.Equals("LocalDocument") ?? false;
    }
}
