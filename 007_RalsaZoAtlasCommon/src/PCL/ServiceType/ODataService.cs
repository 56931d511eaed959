/*
 * Adds OData connection settings to a service, with fallbacks. A null or empty ReturnUrl reads
 * back as ConfigXmlOData.DefaultReturnUrl, and a batch size of 0 reads back as
 * UploadBatchSizeDefault, 100. These services report that manual joins are not possible.
 */
using RalsaZo.Atlas.Common.ConfigXml;
using System;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.ServiceConfig;

namespace RalsaZo.Atlas.Common.PCL.ServiceType
{
    [DataContract(Namespace = "http://www.selviza.com/JetUploader10", IsReference = true)]
    public class ODataService : Service
    {
        public static int UploadBatchSizeDefault => 100;
        
        [DataMember]
        public string Url { get; set; }
        [DataMember]
        public string ClientId { get; set; }
        [DataMember]
        public string Authority { get; set; }
        [DataMember]
        public string Resource { get; set; }
        private string _returnUrl;
        [DataMember]
        public string ReturnUrl
        {
            get => string.IsNullOrEmpty(_returnUrl) ? ConfigXmlOData.DefaultReturnUrl : _returnUrl;
            set => _returnUrl = value;
        }

        private int _uploadBatchSize;
        [DataMember]
        public int UploadBatchSize
        {
            // Only zero falls back to the default; a negative value is returned as stored.
            get => !_uploadBatchSize.Equals(0) ? _uploadBatchSize : UploadBatchSizeDefault;
            set => _uploadBatchSize = value;
        }

        public override bool CanManualJoin => false;
    }
}
