/*
 * Represents a data connection choice in the query wizard. An instance is either built from a
 * ServiceViewModel, so it can create a DataConnection, or holds only a name.
 */
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using System;

// ReSharper disable once CheckNamespace
namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    /// <summary>
    /// Model class to represent a data connection within the create query wizard.
    /// </summary>
    public class NewDataConnection
    {
        /// <summary>
        /// The constructor is private, so instances come only from the Create overloads and
        /// Duplicate.
        /// </summary>
        private NewDataConnection()
        {
        }

        public string Name { get; set; }

        /// <summary>
        /// The platform falls back to Ax whenever no service is attached.
        /// </summary>
        public DataPlatform DataPlatform => Service?.DataPlatform ?? DataPlatform.Ax7;

        public DataPlatformTypeIcon DataPlatformIcon { get; set; }

        public bool IsCacheConnection { get; set; }

        public ServiceViewModel Service { get; private set; }

        public DataConnection BuildModel()
        {
            if (Service == null)
            {
                // A connection made from a name alone has no Service and always fails here.
                throw new NullReferenceException("Cannot create connection: Service is not set");
            }
            return Service.CreateConnection();
        }

        public NewDataConnection Duplicate()
        {
            // The copy shares the same Service reference. IsCacheConnection is not copied and
            // starts false.
            return new NewDataConnection
            {
                Name = Name,
                DataPlatformIcon = DataPlatformIcon,
                Service = Service
            };
        }

        public static NewDataConnection Create(ServiceViewModel service)
        {
            // A null service gives a null result, not an empty connection.
            return service == null ? null : new NewDataConnection
            {
                Name = service.Name,
                DataPlatformIcon = service.DataPlatformIcon,
                Service = service
            };
        }

        public static NewDataConnection Create(string connectionName)
        {
            // This has only a name: DataPlatform reads as Ax and BuildModel throws.
            return new NewDataConnection
                       {
                           Name = connectionName
                       };
        }
    }
}
