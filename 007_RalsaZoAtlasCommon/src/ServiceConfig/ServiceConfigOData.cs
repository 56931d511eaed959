/*
 * Extends the shared service configuration with the settings of an OData service: endpoint URL,
 * client id, authority, resource, return URL and upload batch size. Each override calls the base
 * version first, so the common fields are filled or written before the OData ones. The dictionary
 * constructor, the Service setter, IniRead and IniWrite all follow this order.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.ConfigXml;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.ServiceType;

namespace RalsaZo.Atlas.Common.ServiceConfig
{
    [DataContract(Namespace = "http://www.selviza.com/JetUploader10")]
    public class ServiceConfigOData : ServiceConfigBase, IServiceConfigOData
    {
        /// <summary>
        /// The base constructor has already read the common keys by now. A missing or non-integer
        /// UploadBatchSize falls back to ODataService.UploadBatchSizeDefault, and a missing
        /// ReturnUrl falls back to ConfigXmlOData.DefaultReturnUrl.
        /// </summary>
        public ServiceConfigOData(IDictionary<string, string> properties, DataPlatform dataPlatform) : base(properties, dataPlatform)
        {
            Url = PropertyStringGet("Url");
            ClientId = PropertyStringGet("ClientId");
            Authority = PropertyStringGet("Authority");
            Resource = PropertyStringGet("Resource");
            ReturnUrl = PropertyStringGet("ReturnUrl", ConfigXmlOData.DefaultReturnUrl);
            UploadBatchSize = PropertyIntNullableGet("UploadBatchSize") ?? ODataService.UploadBatchSizeDefault;
        }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string ClientId { get; set; }

        [DataMember]
        public string Authority { get; set; }

        [DataMember]
        public string Resource { get; set; }

        [DataMember]
        public string ReturnUrl { get; set; }

        [DataMember]
        public int UploadBatchSize { get; set; }

        public override Service Service
        {
            // The value must be an ODataService. For any other Service type the casts throw
            // InvalidCastException, but only after ServiceBase has already copied the common
            // fields.
            set
            {
                ServiceBase = value;
                Url = ((ODataService)value).Url;
                ClientId = ((ODataService)value).ClientId;
                Authority = ((ODataService)value).Authority;
                Resource = ((ODataService)value).Resource;
                ReturnUrl = ((ODataService)value).ReturnUrl;
                UploadBatchSize = ((ODataService)value).UploadBatchSize;
            }
        }

        public override void IniRead(AtlasSetupIni iniFile, string section)
        {
            base.IniRead(iniFile, section);
            Url = iniFile.IniReadValue(section, "Url");
            ClientId = iniFile.IniReadValue(section, "ClientId");
            Authority = iniFile.IniReadValue(section, "Authority");
            Resource = iniFile.IniReadValue(section, "Resource");
            // No default is passed here, unlike the constructor, which falls back to
            // ConfigXmlOData.DefaultReturnUrl.
            ReturnUrl = iniFile.IniReadValue(section, "ReturnUrl");
            UploadBatchSize = iniFile.IniReadIntValue(section, "UploadBatchSize", ODataService.UploadBatchSizeDefault);
        }

        public override void IniWrite(AtlasSetupIni iniFile, string section)
        {
            base.IniWrite(iniFile, section);
            iniFile.IniWriteValue(section, "Url", Url);
            iniFile.IniWriteValue(section, "ClientId", ClientId);
            iniFile.IniWriteValue(section, "Authority", Authority);
            iniFile.IniWriteValue(section, "Resource", Resource);
            iniFile.IniWriteValue(section, "ReturnUrl", ReturnUrl);
            // A batch size of 0 is stored as the default instead: 0 is written as
            // ODataService.UploadBatchSizeDefault, while 250 is written as 250.
            iniFile.IniWriteValue(section, "UploadBatchSize", !UploadBatchSize.Equals(0) ? UploadBatchSize : ODataService.UploadBatchSizeDefault);
        }
    }
}
