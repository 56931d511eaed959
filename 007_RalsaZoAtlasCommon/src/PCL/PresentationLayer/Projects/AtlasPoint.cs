/*
 * A serializable pair of double coordinates. DiagramNode uses it for Position, and PdfContent uses
 * it for ScrollOffset.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class AtlasPoint
    {
        [DataMember]
        public double X { get; set; }

        [DataMember]
        public double Y { get; set; }
    }
}
