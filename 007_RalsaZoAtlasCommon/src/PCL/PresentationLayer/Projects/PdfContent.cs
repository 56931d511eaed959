/*
 * A PDF content item: document bytes and source file name, plus the viewer state. That state
 * covers scale and selection modes as strings, the scroll offset and the zoom, and flags switch
 * individual viewer controls on or off.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class PdfContent : ContentBase
    {
        [DataMember]
        public byte[] DocumentData { get; set; }

        [DataMember]
        public string SourceFileName { get; set; }
        
        [DataMember]
        public string ScaleMode { get; set; }

        [DataMember]
        public string SelectionMode { get; set; }

        [DataMember]
        public AtlasPoint ScrollOffset { get; set; }

        [DataMember]
        public double Zoom { get; set; }

        [DataMember]
        public bool IsPageButtonsEnabled { get; set; }

        [DataMember]
        public bool IsFitModeEnabled { get; set; }

        [DataMember]
        public bool IsPageNumberEnabled { get; set; }

        [DataMember]
        public bool IsPrintEnabled { get; set; }

        [DataMember]
        public bool IsSelectionModeEnabled { get; set; }

        [DataMember]
        public bool IsZoomEnabled { get; set; }

        /// <summary>
        /// Clearing keeps the document bytes, the view state and the flags as they are.
        /// </summary>
        public override void ClearData()
        {
        }
    }
}
