/*
 * Combines several master queries under one list of output columns; a union QueryResult maps each
 * master result's columns onto these columns by their ColumnIndex.
 */
namespace RalsaZo.Atlas.Common.PCL.Query
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://www.vendor.example/JetUploader10", IsReference = true)]
    [KnownType(typeof(MasterQuery))]
    public class UnionQuery : IUnionQuery
    {
        public UnionQuery()
        {
            this.MasterQueries = new List<IMasterQuery>();
            this.Columns = new List<Column>();
        }

        [DataMember]
        public List<IMasterQuery> MasterQueries { get; set; }
        [DataMember]
        public List<Column> Columns { get; set; }
        [DataMember]
        public List<QueryIndex> IndexList { get; set; }

        public void AddMasterQuery(MasterQuery masterQuery)
        {
            this.MasterQueries.Add(masterQuery);
        }

        public IMasterQuery PrimaryMasterQuery
        {
            // The first master query added counts as the primary one, and the result is null when
            // none has been added.
            get { return this.MasterQueries.FirstOrDefault(); }
        }
    }
}
