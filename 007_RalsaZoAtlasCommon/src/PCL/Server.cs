/*
 * Describes a server and its configured services. It is serialized as a data contract with
 * reference tracking, so a service's back-reference to this server is written once. NextPort picks
 * a port for a new service, while PortInUse checks only the configured services. AtlasPath is not
 * a data member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.ServiceConfig;
using RalsaZo.Atlas.Common.PCL.ServiceType;

namespace RalsaZo.Atlas.Common.PCL
{
    [DataContract(Namespace = "http://www.selviza.com/JetUploader10", IsReference = true)]
    public class Server
    {
        [DataMember]
        public string ServerName { get; set; }
        [DataMember]
        public List<Service> Services { get; set; }

        private string _atlasPath;
        public string AtlasPath
        {
            get { return _atlasPath; }
            set { _atlasPath = value; }
        }

        /// <summary>
        /// Starts one above the highest service port, or at the default port when there are no
        /// services. It then steps past ports held by active TCP listeners. Services on 8000 and
        /// 8002 give 8003; listeners on 8003 and 8004 push the result to 8005.
        /// </summary>
        public int NextPort
        {
            get
            {
                var port = Services?.Count > 0 ? Services.Max(s => s.Port) + 1 : ServiceConfigBase.DefaultPort;

                // Checking if port assigned to services are not used already in others application.
                var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                var testPort = port;
                var details = ipGlobalProperties.GetActiveTcpListeners()
                    .Select(listener => listener.Port).Where(tcpPort => tcpPort >= testPort).ToList();

                while (details.Any(r => r == port))
                {
                    port++;
                }

                return port;
            }
        }
        public bool PortInUse(int port)
        {
            return Services != null && Services.Count(s => s.Port.Equals(port)) != 0;
        }
    }
}
