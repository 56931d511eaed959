/*
 * Places one content item on a Canvas, giving its Position and its Width and Height as doubles.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class DiagramNode : ContentContainerBase
    {
        [DataMember]
        public AtlasPoint Position { get; set; }

        [DataMember]
        public double Height { get; set; }

        [DataMember]
        public double Width { get; set; }
    }
}
