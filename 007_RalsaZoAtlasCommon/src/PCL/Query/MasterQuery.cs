/*
 * Holds a whole query as a list of server queries, the relations between them, display columns,
 * attributes and an optional record limit. Setting Columns pushes each field column into the
 * output fields of the matching data source of the first server query, so that query must be added
 * before Columns is set.
 */
namespace RalsaZo.Atlas.Common.PCL.Query
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    [DataContract(IsReference = true, Namespace = "http://www.vendor.example/JetUploader10")]
    [KnownType(typeof(ServerQuery))]
    [KnownType(typeof(DataConnection))]
    public class MasterQuery : IMasterQuery
    {
        [DataMember]
        private ColumnCollection _columns = new ColumnCollection();
        [DataMember]
        private Dictionary<AtlasQueryAttributeName, string> _attributes = new Dictionary<AtlasQueryAttributeName, string>();

        public MasterQuery(bool createServerQuery = false)
        {
            ServerQueries = new List<IServerQuery>();
            ServerQueryRelations = new List<ServerQueryRelation>();
            if (createServerQuery)
            {
                var serverQuery = new ServerQuery();
                AddServerQuery(serverQuery);
            }
        }

        public MasterQuery(IServerQuery serverQuery)
        {
            ServerQueries = new List<IServerQuery>();
            ServerQueryRelations = new List<ServerQueryRelation>();
            AddServerQuery(serverQuery);
        }

        private Guid _id {get;set;}

        public Guid Id
        {
            // Generated lazily on first read; since _id is not a data member, a deserialized copy
            // gets a fresh Guid.
            get { if (_id.Equals(default(Guid))){_id = Guid.NewGuid(); return _id;}else{ return _id; } }
        }

        [DataMember]
        public List<IServerQuery> ServerQueries { get; set; }

        public void AddServerQuery(IServerQuery serverQuery)
        {
            ServerQueries.Add(serverQuery);
        }

        public Dictionary<AtlasQueryAttributeName, string> Attributes
        {
            get
            {
                return _attributes;
            }
            set
            {
                _attributes = value;
            }
        }

        [DataMember]
        public List<ServerQueryRelation> ServerQueryRelations { get; private set; }

        [DataMember]
        public uint? RecordLimit
        {
            get;
            set;
        }

        public ColumnCollection Columns
        {
            get { return _columns; }
            set
            {
                // Needs at least one server query, because First throws on an empty list, and
                // looks up each column's DataSourceKey in that query's DataSourcesDict. The Where
                // filter runs lazily per item, so if two columns share a field key, the first is
                // added and the second is skipped rather than added twice.
                _columns = value;

                //add any extra columns inherited to the qury to the list of output fields in the corresponding ds
                foreach (FieldOutputField field in _columns.OfType<FieldColumn>().Select(fieldColumn => fieldColumn.Field).Where(field => !ServerQueries.First().DataSourcesDict[field.DataSourceKey].OutputFields.ContainsKey(field.Key)))
                {
                    ServerQueries.First().DataSourcesDict[field.DataSourceKey].OutputFields.Add(field.Key, field);
                }
            }
        }
    }
}
