/*
 * Lists seven batch execution states. The DataContract attribute and EnumMember on every member
 * let the data contract serializer write each state by name.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.Batch
{
    [DataContract(Namespace = "http://www.uploader-vendor.example/JetUploader10")]
    public enum ExecutionState
    {
        [EnumMember]
        Ready,

        [EnumMember]
        Success,

        [EnumMember]
        Error,

        [EnumMember]
        Skipped,

        [EnumMember]
        Warning,

        [EnumMember]
        Running,

        [EnumMember]
        Incomplete
    };
}
