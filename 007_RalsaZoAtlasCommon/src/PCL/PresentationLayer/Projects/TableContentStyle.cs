/*
 * Table-wide appearance settings: a background string, plus flags for showing a border and for
 * interactivity.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class TableContentStyle
    {
        [DataMember]
        public string Background { get; set; }

        [DataMember]
        public bool IsShowBorder { get; set; }

        [DataMember]
        public bool IsInteractive { get; set; }
    }
}
