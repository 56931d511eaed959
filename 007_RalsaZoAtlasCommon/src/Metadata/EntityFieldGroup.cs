/*
 * A set of an entity's fields plus its own attributes, which Entity.GroupFieldsDefault can return.
 * Unlike Entity.Fields, this dictionary matches field names case-sensitively.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.Metadata
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class EntityFieldGroup
    {
        [DataMember] private Dictionary<string, string> _attributes = new Dictionary<string, string>();
        [DataMember] private Dictionary<string, EntityField> _fields = new Dictionary<string, EntityField>();

        public Dictionary<string, string> Attributes { get => this._attributes; set => this._attributes = value; }
        public Dictionary<string, EntityField> Fields { get => this._fields; set => this._fields = value; }
    }
}
