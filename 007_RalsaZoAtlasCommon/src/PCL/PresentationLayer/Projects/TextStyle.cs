/*
 * Text formatting used by text content and table columns: foreground string, font size and family,
 * bold, italic and underline flags, horizontal and vertical alignment strings, and wrapping.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class TextStyle
    {
        [DataMember]
        public string Foreground { get; set; }

        [DataMember]
        public double FontSize { get; set; }

        [DataMember]
        public bool IsBold { get; set; }

        [DataMember]
        public bool IsItalic { get; set; }

        [DataMember]
        public bool IsUnderline { get; set; }

        [DataMember]
        public string TextAlignment { get; set; }

        [DataMember]
        public string FontFamily { get; set; }

        [DataMember]
        public string VerticalAlignment { get; set; }

        [DataMember]
        public bool IsWrapText { get; set; }
    }
}
