/*
 * Styling for one table column: a text style, background and width as strings, and the sparkline
 * style for sparkline columns.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class TableColumnStyle
    {
        [DataMember]
        public TextStyle TextStyle { get; set; }

        [DataMember]
        public string Background { get; set; }

        [DataMember]
        public string Width { get; set; }

        [DataMember]
        public SparklineStyle SparklineStyle { get; set; }
    }
}
