/*
 * An image content item: raw bytes, the source file name, and stretch and alignment settings kept
 * as strings.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class ImageContent : ContentBase
    {
        [DataMember]
        public byte[] ImageData { get; set; }

        [DataMember]
        public string Stretch { get; set; }

        [DataMember]
        public string SourceFileName { get; set; }

        [DataMember]
        public string HorizontalAlignment { get; set; }

        [DataMember]
        public string VerticalAlignment { get; set; }

        /// <summary>
        /// Clearing leaves the image bytes and all settings unchanged.
        /// </summary>
        public override void ClearData()
        {
        }
    }
}
