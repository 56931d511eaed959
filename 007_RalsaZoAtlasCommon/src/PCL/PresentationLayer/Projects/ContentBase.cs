/*
 * Abstract base for displayable content. Every subclass carries a Title and must define what
 * ClearData empties.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public abstract class ContentBase
    {
        [DataMember]
        public string Title { get; set; }
        public abstract void ClearData();
    }
}
