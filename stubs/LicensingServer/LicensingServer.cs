// Stand-in for the vendor's licensing server (not in this repository). It implements the four
// operations of ILicensingService and always refuses: no licence element is ever returned, so no
// key is made and no licence passes. Unsecured WSHttpBinding only (what Mono's WCF can host).
namespace LicensingServerStandIn
{
    using System;
    using System.ServiceModel;
    using System.Xml;
    using System.Xml.Linq;
    using RalsaZo.Atlas.LicensingContracts;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class LicensingServer : ILicensingService
    {
        public int Calls { get; private set; }

        public bool IsValidLicense(string companyName, string licenseKey)
        {
            Calls++;
            return false;
        }

        public XmlElement ActivateLicense(string hardwareId, string licenseKey, string buildNum, object[] param)
        {
            Calls++;
            return null;
        }

        public XmlElement UpdateLicense(XmlElement licenseEle, string buildNum, object[] param)
        {
            Calls++;
            return null;
        }

        public XElement GetRelatedLicenses(XmlElement licenseEle)
        {
            Calls++;
            return null;
        }

        /// <summary>Hosts the service at baseAddress + "1" and "2", the paths the client uses.</summary>
        public ServiceHost Start(Uri baseAddress)
        {
            var host = new ServiceHost(this, baseAddress);
            host.AddServiceEndpoint(typeof(ILicensingService), new WSHttpBinding(SecurityMode.None), "1");
            host.AddServiceEndpoint(typeof(ILicensingService), new WSHttpBinding(SecurityMode.None), "2");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            var address = new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:18731/");
            using (var host = new LicensingServer().Start(address))
            {
                Console.WriteLine("Licensing server stand-in (refuses every licence) at " + address + "; Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}
