/*
 * Data-contract holder for instruction text and an external link with its display label, with no
 * behaviour of its own.
 */
namespace RalsaZo.Atlas.Common.PCL.PresentationLayer
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class MetaData
    {
        [DataMember]
        public string Instructions { get; set; }
        [DataMember]
        public string ExternalLink { get; set; }
        [DataMember]
        public string ExternalLinkLabel { get; set; }
    }
}
