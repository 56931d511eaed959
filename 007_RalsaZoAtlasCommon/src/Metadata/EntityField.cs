/*
 * One field of an entity: its attributes, relations and id, plus a Key that joins the data source
 * key and the field name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.Metadata
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class EntityField : IEntityField
    {
        [DataMember] private Dictionary<string, string> _attributes = new Dictionary<string, string>();
        [DataMember] private List<EntityRelation> _relations = new List<EntityRelation>();
        [DataMember] int _id;
        [DataMember] string _key;

        public Dictionary<string, string> Attributes { get => this._attributes; set => this._attributes = value; }
        public int Id { get => this._id; set => this._id = value; }

        public string Key
        {
            get
            {
                // The key is cached once built: DataSourceKey ds1 with Name Amount gives
                // ds1.Amount. Without DataSourceKey the key stays null and is retried on each
                // read; with it but no Name, this throws KeyNotFoundException.
                if (this._key == null && this.Attributes.ContainsKey("DataSourceKey")) 
                {
                    this._key = string.Format("{0}.{1}", this.Attributes["DataSourceKey"], this.Attributes["Name"]);
                }
                return this._key;
            }
        }

        public List<EntityRelation> Relations { get => _relations; set => _relations = value; }
    }
}
