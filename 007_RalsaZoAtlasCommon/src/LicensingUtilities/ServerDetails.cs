/*
 * Serializable server name and port, both kept as text. IsValid accepts any pair where both values
 * are non-empty.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.LicensingUtilities
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class ServerDetails
    {
        /// <summary>
        /// server name
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// server port
        /// </summary>
        [DataMember]
        public string Port { get; set; }

        public ServerDetails()
        {
        }

        public ServerDetails(string name, string port)
        {
            Name = name;
            Port = port;
        }

        public bool IsValid()
        {
            // The port is not checked to be numeric, so ("srv", "80a") counts as valid, while a
            // null or empty name or port does not.
            return string.IsNullOrEmpty(Name) == false && string.IsNullOrEmpty(Port) == false;
        }
    }
}
