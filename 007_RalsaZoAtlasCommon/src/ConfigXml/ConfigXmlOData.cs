/*
 * Extends the shared configuration file with OData connection settings. These are the service URL,
 * client id, authority, resource, return URL, upload batch size and account credentials. Each is
 * kept as a child of the root element and is created empty on first access, like the base
 * settings. Most getters return the stored text unchanged. ReturnUrl and UploadBatchSize replace
 * empty or unusable text with a default, but the file itself keeps the empty value until a setter
 * runs and Save is called.
 */
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Common.ConfigXml
{
    public class ConfigXmlOData : ConfigXml
    {
        /// <summary>
        /// Being a static, writable field, assigning it changes the ReturnUrl fallback for every
        /// instance.
        /// </summary>
        public static string DefaultReturnUrl = "https://www.ralsazoinc.com";

        public ConfigXmlOData(string configXmlFilename) : base(configXmlFilename)
        {
        }

        //********
        private System.Xml.Linq.XElement UrlElement => Element(base.ConfigurationElement, "Url");
        public string Url
        {
            get => UrlElement.Value;
            set => UrlElement.Value = NullCheck(value);
        }

        //********
        private System.Xml.Linq.XElement ClientIdElement => Element(base.ConfigurationElement, "ClientId");
        public string ClientId
        {
            get => ClientIdElement.Value;
            set => ClientIdElement.Value = NullCheck(value);
        }

        //********
        private System.Xml.Linq.XElement AuthorityElement => Element(base.ConfigurationElement, "Authority");
        public string Authority
        {
            get => AuthorityElement.Value;
            set => AuthorityElement.Value = NullCheck(value);
        }

        //********
        private System.Xml.Linq.XElement ResourceElement => Element(base.ConfigurationElement, "Resource");
        public string Resource
        {
            get => ResourceElement.Value;
            set => ResourceElement.Value = NullCheck(value);
        }

        //********
        private System.Xml.Linq.XElement ReturnUrlElement => Element(base.ConfigurationElement, "ReturnUrl");
        public string ReturnUrl
        {
            // The element value is never null, so NullCheck passes the text through unchanged.
            // Only empty text switches to DefaultReturnUrl.
            get => !string.IsNullOrEmpty(NullCheck(ReturnUrlElement.Value)) ? NullCheck(ReturnUrlElement.Value) : DefaultReturnUrl;
            set => ReturnUrlElement.Value = NullCheck(value);
        }

        //********
        private System.Xml.Linq.XElement UploadBatchSizeElement => Element(base.ConfigurationElement, "UploadBatchSize");
        public int UploadBatchSize
        {
            // Empty, non-numeric or overflowing text gives the service default, while any value
            // that parses is returned as is. For example, "abc" gives the default and "-5" gives
            // -5.
            get => !int.TryParse(UploadBatchSizeElement.Value, out var intReturn) ? PCL.ServiceType.ODataService.UploadBatchSizeDefault : intReturn;
            // Written with the current culture's formatting of the integer.
            set => UploadBatchSizeElement.Value = value.ToString();
        }

        //********
        private System.Xml.Linq.XElement LiveAccountUserNameElement => Element(base.ConfigurationElement, "LiveAccountUserName");
        public string LiveAccountUserName
        {
            get => LiveAccountUserNameElement.Value;
            set => LiveAccountUserNameElement.Value = NullCheck(value);
        }

        //********
        private System.Xml.Linq.XElement LiveAccountPasswordElement => Element(base.ConfigurationElement, "LiveAccountPassword");
        public string LiveAccountPassword
        {
            get => LiveAccountPasswordElement.Value;
            // Stored as the exact text supplied, as a plain element value.
            set => LiveAccountPasswordElement.Value = NullCheck(value);
        }
    }
}
