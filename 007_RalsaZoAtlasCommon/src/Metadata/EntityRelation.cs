/*
 * Describes a relation through its attributes, a DynamicRelation flag and its FieldRelationship
 * list. FieldRelationships has no initializer, so it is null until assigned.
 */
using RalsaZo.Atlas.Common.PCL;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.Metadata
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class EntityRelation
    {
        [DataMember] private Dictionary<string, string> _attributes = new Dictionary<string, string>();

        [DataMember]
        public bool DynamicRelation { get; set; }

        [DataMember]
        public List<FieldRelationship> FieldRelationships { get; set; }

        public Dictionary<string, string> Attributes { get => this._attributes; set => this._attributes = value; }
    }
}
