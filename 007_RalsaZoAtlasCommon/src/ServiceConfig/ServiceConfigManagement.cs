using System;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL.ServiceType;

namespace RalsaZo.Atlas.Common.ServiceConfig
{
    /// <summary>
    /// Settings of the management service; by default it runs on this machine at <see cref="ServiceConfigBase.DefaultPort"/>.
    /// </summary>
    [DataContract(Namespace = "http://www.selviza.com/JetUploader10")]
    public class ServiceConfigManagement : ServiceConfigBase
    {
        public static string DefaultHost => Environment.MachineName;

        public override Service Service
        {
            set { ServiceBase = value; }
        }
    }
}
