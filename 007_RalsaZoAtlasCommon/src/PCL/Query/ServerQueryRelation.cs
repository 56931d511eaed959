/*
 * Data-contract description of a join between two server queries, identified by their indexes,
 * with the primary-key and foreign-key fields to match and the join mode.
 */
namespace RalsaZo.Atlas.Common.PCL.Query
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://www.vendor.example/JetUploader10", IsReference = true)]
    public class ServerQueryRelation
    {

        public ServerQueryRelation()
        {
            // Both key lists start empty and have private setters, so callers fill them in place.
            this.PrimaryKeyRelation = new List<Field>();
            this.ForeignKeyRelation = new List<Field>();
        }

        [DataMember]
        public int PrimaryServerQueryIndex { get; set; }

        [DataMember]
        public int SecondaryServerQueryIndex { get; set; }

        [DataMember]
        public List<Field> PrimaryKeyRelation { get; private set; }

        [DataMember]
        public List<Field> ForeignKeyRelation { get; private set; }

        [DataMember]
        public DataSourceJoinMode JoinMode { get; set; }
    }

}
