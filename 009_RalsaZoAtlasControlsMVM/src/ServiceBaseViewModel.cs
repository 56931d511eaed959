/*
 * Base for service view models. It holds the display names and icon, matches a connection name
 * case-insensitively, and builds sample ServiceViewModel instances for a given platform.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.PCL.ServiceType;

namespace RalsaZo.Atlas.Controls.MVM
{
    public class ServiceBaseViewModel : ViewModelBase, IEquatable<String>
    {
        /// <summary>
        /// Explicit implementation, so code that compares the model with a string matches by
        /// connection name, exactly as EqualsConnection does.
        /// </summary>
        bool IEquatable<String>.Equals(String connectionName)
        => EqualsConnection(connectionName);

        public string Name { get; set; }

        public string Label { get; set; }

        public string DataPlatformLabel { get; set; }

        /// <summary>
        /// Uses invariant culture and ignores case, so "AX2012" matches "ax2012". Name must not be
        /// null.
        /// </summary>
        public bool EqualsConnection(string connectionName)
        {
            return Name.Equals(connectionName, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Only the name is carried into the new connection.
        /// </summary>
        public DataConnection CreateConnection()
        => new DataConnection { Name = Name };

        public DataPlatformTypeIcon DataPlatformIcon { get; protected set; }

        /// <summary>
        /// AX and D365 get an OData service whose name and alias are both set to name. GP gets a
        /// placeholder OData service labelled "Unknown: GP". Any other platform throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static ServiceViewModel CreateServiceSample(DataPlatform platform, string name)
        {
            Service service;
            switch (platform)
            {
                case DataPlatform.Ax7:
                case DataPlatform.OData:
                    service = new ODataService();
                    break;

                case DataPlatform.GP:
                    service = null;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("Unsupported platform: " + platform.ToString());
            }

            if (service != null)
            {
                service.InstanceName = name;
                service.Alias = name;
                service.DataPlatform = platform;

                var vm = ServiceViewModel.CreateService(service);
                return vm;
            }

            // The placeholder has no alias, and its label ignores the name that was passed in.
            Service unknownService = new ODataService();
            unknownService.InstanceName = "Unknown: " + platform.ToString();
            unknownService.DataPlatform = platform;
            return ServiceViewModel.CreateService(unknownService);
        }

        /// <summary>
        /// Puts name first and defaults the platform to AX; it delegates to the other overload.
        /// </summary>
        public static ServiceViewModel CreateServiceSample(string name, DataPlatform dataPlatform = DataPlatform.Ax7)
        {
            return CreateServiceSample(dataPlatform, name);
        }
    }
}
