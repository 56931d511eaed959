namespace RalsaZo.Atlas.LicensingProxy
{
    using RalsaZo.Atlas.LicensingContracts;
    using System.ServiceModel;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// This class is a proxy client for the WCF service endpoint exposed in ILicensingService hence the name <i>LicensingClient</i>
    /// </summary>
    public class LicensingClient : ClientBase<ILicensingService>, ILicensingService
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public LicensingClient()
        {
        }

        /// <summary>
        /// Binding and address are taken from the caller, so no endpoint configuration section is
        /// read; the parameterless constructor relies on the application's configuration for
        /// ILicensingService instead.
        /// </summary>
        public LicensingClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// This method is used by clients to check the validity of a license by passing in a company name and a license key.
        /// This method returns a <code>System.Boolean</code> <i>True</i> to indicate that the license is valid, <i>False</i> otherwise.
        /// </summary>
        public bool IsValidLicense(string companyName, string licenseKey)
        {
            // Channel is opened lazily by ClientBase on first use; a faulted channel is not
            // recreated here, so after a communication error this instance must be aborted and
            // replaced.
            return this.Channel.IsValidLicense(companyName, licenseKey);
        }

        /// <summary>
        /// This method is used to activate a license and returns it as an XML element.
        /// </summary>
        /// <param name="hardwareId">hardware identifier of the machine</param>
        /// <param name="licenseKey">a license number</param>
        /// <param name="buildNum">Server's build number</param>
        /// <param name="param">extra arguments</param>
        /// <returns>License as System.Xml.XmlElement</returns>
        public XmlElement ActivateLicense(string hardwareId, string licenseKey, string buildNum, object[] param)
        {
            // The object array is serialized by the service contract, so every element must be of
            // a type the contract knows, or the call fails at serialization.
            return this.Channel.ActivateLicense(hardwareId, licenseKey, buildNum, param);
        }

        /// <summary>
        /// This method is used to update a license.
        /// </summary>
        /// <param name="licenseEle">XML element of the license</param>
        /// <param name="buildNum">Server's build number</param>
        /// <param name="param">extra arguments</param>
        /// <returns>License as System.Xml.XmlElement</returns>
        public XmlElement UpdateLicense(XmlElement licenseEle, string buildNum, object[] param)
        {
            // The element is passed straight through; the returned element is a new deserialized
            // copy, not the one passed in.
            return this.Channel.UpdateLicense(licenseEle, buildNum, param);
        }

        /// <summary>
        /// This method is used to obtain the licenses related to a license.
        /// </summary>
        /// <param name="licenseEle">XML element of the license</param>
        /// <returns>Related licenses as System.Xml.Linq.XElement</returns>
        public XElement GetRelatedLicenses(XmlElement licenseEle)
        {
            // Unlike the other calls, the result comes back as an XElement rather than an
            // XmlElement.
            return this.Channel.GetRelatedLicenses(licenseEle);
        }
    }
}
