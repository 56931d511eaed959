/*
 * Sparkline chart styles (line, area and column), marked so the data contract serializer writes
 * each one by member name.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects
{
    [DataContract(Namespace = "http://www.uploader-vendor.example/JetUploader10")]
    public enum SparkLineType
    {
        [EnumMember]
        Line,

        [EnumMember]
        Area,

        [EnumMember]
        Column
    }
}
