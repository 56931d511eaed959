/*
 * Base for any item that holds one ContentBase. The KnownType list names the four content types
 * the serializer accepts in Content.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    [KnownType(typeof(TextContent))]
    [KnownType(typeof(ImageContent))]
    [KnownType(typeof(PdfContent))]
    [KnownType(typeof(RtfContent))]
    public abstract class ContentContainerBase
    {
        [DataMember]
        public ContentBase Content { get; set; }
    }
}
