/*
 * Describes one data-source entity as serializable metadata: its fields keyed by name, field
 * groups, attributes, relations, methods and indexes. Key is derived lazily from DsType and the
 * Name attribute. GroupFieldsDefault picks the fields to show by default, Sort reorders Fields by
 * an attribute, and GetUniqueFields filters them by the UniqueField attribute.
 */
using RalsaZo.Atlas.Common.PCL;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.Metadata
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class Entity
    {
        public Entity()
        {
        }

        /// <summary>
        /// Field names are looked up case-insensitively, unlike the other dictionaries here. A
        /// dictionary assigned through the Fields setter brings its own comparer.
        /// </summary>
        [DataMember] private Dictionary<string, EntityField> _fields = new Dictionary<string, EntityField>(System.StringComparer.OrdinalIgnoreCase);
        [DataMember] private Dictionary<string, EntityFieldGroup> _groups = new Dictionary<string, EntityFieldGroup>();
        [DataMember] private Dictionary<string, string> _attributes = new Dictionary<string, string>();
        [DataMember] private List<EntityRelation> _relations = new List<EntityRelation>();
        [DataMember] private List<string> _methods = new List<string>();
        [DataMember] private Dictionary<string, List<string>> _indexes = new Dictionary<string, List<string>>();
        [DataMember] int _id;
        [DataMember] private Dictionary<string, int> _fieldsNameToId = new Dictionary<string, int>();
        [DataMember] bool _propertiesOnly;
        [DataMember] string _key;
        [DataMember] DataSourceType _dsType;

        public Dictionary<string, EntityField> Fields { get => this._fields; set => this._fields = value; }
        public Dictionary<string, string> Attributes { get => this._attributes; set => this._attributes = value; }
        public Dictionary<string, EntityFieldGroup> Groups { get => this._groups; set => this._groups = value; }

        public IList<EntityField> GroupFieldsDefault(string defaultGroup)
        {
            int topAmount;
            // Returns the named group's fields when that group exists and is not empty; otherwise
            // it returns the first six entries of Fields in enumeration order. So 4 fields give
            // all 4, and 10 give the first 6.
            return Groups.ContainsKey(defaultGroup) && Groups[defaultGroup].Fields.Any() ? Groups[defaultGroup].Fields.Values.ToList() : (topAmount = Fields.Count()) < 6 ? Fields.Values.Take(topAmount).ToList() : Fields.Values.Take(6).ToList();
        }

        public int Id { get => this._id; set => this._id = value; }

        public Dictionary<string, int> FieldsNameToId { get => this._fieldsNameToId; set => this._fieldsNameToId = value; }

        public bool PropertiesOnly { get => this._propertiesOnly; set => this._propertiesOnly = value; }

        public List<EntityRelation> Relations { get => this._relations; set => this._relations = value; }

        public List<string> Methods { get => _methods; set => _methods = value; }

        public Dictionary<string, List<string>> Indexes
        {
            get => _indexes;
            set => _indexes = value;
        }

        public string Key {
            get
            {
                // The key is built on first read and then cached, also across serialization, so
                // later changes to DsType or Name do not alter it. Without a Name attribute this
                // throws KeyNotFoundException.
                if(this._key == null)
                {
                    this._key = Constants.CreateDataSourceKey(this.DsType, this.Attributes["Name"]);
                }
                return this._key;
            }
        }

        public DataSourceType DsType { get => this._dsType; set => this._dsType = value; }

        public Entity Sort(string attributeName)
        {
            var ordered = new List<KeyValuePair<string, EntityField>>(_fields);
            // Values compare with culture-sensitive CompareTo, and fields lacking the attribute
            // sort last, so b, missing, a becomes a, b, missing. List.Sort is unstable, so ties
            // may swap.
            ordered.Sort((first, second) =>
            {
                string firstAttributeVal = first.Value.Attributes.ContainsKey(attributeName) ? first.Value.Attributes[attributeName] : null;
                string secondAttributeVal = second.Value.Attributes.ContainsKey(attributeName) ? second.Value.Attributes[attributeName] : null;

                if (firstAttributeVal != null && secondAttributeVal != null)
                {
                    return firstAttributeVal.CompareTo(secondAttributeVal);
                }

                if (firstAttributeVal != null)
                {
                    return -1;
                }

                if (secondAttributeVal != null)
                {
                    return 1;
                }

                return 0;
            }
            );

            // The same dictionary is refilled in sorted order, so it keeps its case-insensitive
            // comparer and enumerates in that order. This entity is changed in place and returned
            // for chaining.
            _fields.Clear();
            foreach (var entry in ordered)
            {
                _fields.Add(entry.Key, entry.Value);
            }

            return this;
        }

        public IList<EntityField> GetUniqueFields()
        {
            // The attribute key must be exactly UniqueField, and its value must parse as a
            // boolean, or bool.Parse throws FormatException.
            return Fields.Values.Where(field => field.Attributes.ContainsKey("UniqueField") && bool.Parse(field.Attributes["UniqueField"])).ToList();
        }
    }
}
