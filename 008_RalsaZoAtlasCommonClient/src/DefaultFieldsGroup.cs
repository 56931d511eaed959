/*
 * Records, per entity and connection, a serializable group of named default fields. The field list
 * is created on first access.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.CommonClient
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class DefaultFieldsGroup
    {
        private List<DefaultField> _fields;

        [DataMember]
        public string EntityName { get; set; }

        [DataMember]
        public string ConnectionName { get; set; }

        [DataMember]
        public List<DefaultField> Fields
        {
            // Never returns null. A null from the setter or from deserialization is replaced with
            // an empty list on first read.
            get { return _fields ?? (_fields = new List<DefaultField>()); }
            set { _fields = value; }
        }
    }

    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class DefaultField
    {
        /// <summary>
        /// Table name for Sap objects
        /// Dataset or Information area names
        /// Infostore path
        /// </summary>
        [DataMember]
        public string Name { get; set; }
    }
}
