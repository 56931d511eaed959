/*
 * Image bytes with integer Width and Height. The single constructor sets all three together, and
 * Project keeps one as its Thumbnail.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class Image
    {
        [DataMember]
        public byte[] ImageData { get; set; }

        [DataMember]
        public int Width { get; set; }

        [DataMember]
        public int Height { get; set; }

        public Image(byte[] imageData, int width, int height)
        {
            ImageData = imageData;
            Width = width;
            Height = height;
        }
    }
}
