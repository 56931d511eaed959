/*
 * Sparkline appearance for a table column: chart type, main color, optional markers for the last
 * point and for negative points (each with its own color), and whether an axis is shown.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class SparklineStyle
    {
        [DataMember]
        public SparkLineType Type { get; set; }

        [DataMember]
        public string Color { get; set; }

        [DataMember]
        public bool LastPoint { get; set; }
        
        [DataMember]
        public string LastColor { get; set; }

        [DataMember]
        public bool NegativePoint { get; set; }

        [DataMember]
        public string NegativeColor { get; set; }

        [DataMember]
        public bool ShowAxis { get; set; }
    }
}
