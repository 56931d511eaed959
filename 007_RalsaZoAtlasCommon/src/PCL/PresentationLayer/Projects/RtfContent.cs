/*
 * A rich text content item: the text as a string, border, interactivity and background settings,
 * and the name of the last opened file.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class RtfContent : ContentBase
    {
        [DataMember]
        public string Content { get; set; }

        [DataMember]
        public bool IsShowBorder { get; set; }

        [DataMember]
        public bool IsInteractive { get; set; }

        [DataMember]
        public string LastOpenedFile { get; set; }

        [DataMember]
        public string Background { get; set; }

        /// <summary>
        /// Clearing leaves the text and all settings unchanged.
        /// </summary>
        public override void ClearData()
        {
        }
    }
}
