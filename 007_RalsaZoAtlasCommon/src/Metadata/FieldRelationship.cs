/*
 * Holds the PkField and FkField strings of one link in an EntityRelation, plus a Value, with no
 * logic of its own.
 */
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.Metadata
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class FieldRelationship
    {
        [DataMember]
        public string PkField { get; set; }

        [DataMember]
        public string FkField { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
