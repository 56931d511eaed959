/*
 * Declares the WCF operations of the licensing server: a check of a company's license key, then
 * activation, update and lookup of related licenses, where the license itself travels as an
 * XmlElement that is passed back in.
 */
namespace RalsaZo.Atlas.LicensingContracts
{
    using System.ServiceModel;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// The licensing server's contract, as LicensingClient calls it.
    /// </summary>
    [ServiceContract]
    public interface ILicensingService
    {
        [OperationContract]
        bool IsValidLicense(string companyName, string licenseKey);

        [OperationContract]
        XmlElement ActivateLicense(string hardwareId, string licenseKey, string buildNum, object[] param);

        [OperationContract]
        XmlElement UpdateLicense(XmlElement licenseEle, string buildNum, object[] param);

        [OperationContract]
        XElement GetRelatedLicenses(XmlElement licenseEle);
    }
}
