/*
 * Filter layout directions with explicit values zero to three, which fix each number even if
 * members are reordered. EnumMember lets the data contract serializer write them by name.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.FilterGeneration
{
    [DataContract(Namespace = "http://www.uploader-vendor.example/JetUploader10")]
    public enum LayoutDirection
    {
        [EnumMember]
        Left = 0,

        [EnumMember]
        Up = 1,

        [EnumMember]
        Right = 2,

        [EnumMember]
        Down = 3
    }
}
