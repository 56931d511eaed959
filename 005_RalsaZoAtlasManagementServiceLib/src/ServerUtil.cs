/*
 * Resolves local server names and finds installed services that are not running.
 * LocalhostToMachinename maps loopback aliases to the local machine name and can resolve it to a
 * DNS host name, while GetStopServiceList checks every service of every given server through a
 * ServiceController.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.ServiceProcess;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.ServiceType;
using RalsaZo.Atlas.ServerServiceLibrary.Resources;

namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared
{
    public static class ServerUtil
    {
        private static readonly IList<string> LocalHostNames = new List<string> { "localhost", "127.0.0.1" };

        public static string LocalhostToMachinename(string serverName, bool fqdn = false)
        {
            var machineName = serverName;
            if (string.IsNullOrEmpty(serverName) || LocalHostNames.Contains(serverName.Trim().ToLower(CultureInfo.CurrentCulture)))
            {
                machineName = Environment.MachineName;
            }

            if (fqdn)
            {
                // Goes through a DNS lookup, so a name that cannot be resolved makes GetHostEntry
                // throw a SocketException.
                machineName = Dns.GetHostEntry(machineName).HostName;  
            }

            return machineName;
        }

        public static List<Service> GetStopServiceList(List<Server> serversList)
        {
	        var stoppedServicesList = new List<Service>();
            var serviceList = new List<Service>();
            // A null server list yields an empty result.
            if(serversList != null)
            {
                foreach (Server server in serversList)
                {
                    serviceList.AddRange(server.Services);
                }
            }
	
	        foreach(var service in serviceList)
	        {
		        // Opens a controller for the service on its own server and disposes it after the
		        // check; any status other than Running, such as paused or pending, counts as
		        // stopped.
		        using (var controller = new ServiceController(service.Name, service.Server.ServerName))
                {
                    if (ServiceUtils.Status(controller, service.Name, service.Server.ServerName) != ServiceControllerStatus.Running)
                    {
                        stoppedServicesList.Add(service);
                    }
                }
	        }
	
	        return stoppedServicesList;
        }
    }
}
