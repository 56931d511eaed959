namespace RalsaZo.Atlas.Common.PCL.PresentationLayer
{
    using System.Runtime.Serialization;
    using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
    using System.Collections.Generic;
    using Batch;

    /// <summary>
    /// Lighter weight than an instrument, but able to store Atlas queries.
    /// </summary>
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    [KnownType(typeof(ClientQuery))]
    [KnownType(typeof(UploadQuery))]
    [KnownType(typeof(BatchTask))]
    public class AtlasSnippet : IAtlasVersion
    {
        private List<IQuery> _queries = new List<IQuery>();

        public AtlasSnippet()
        {
            this.Version = AtlasVersion.Current.FullVersionWithConfig;
        }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public List<IQuery> Queries
        {
            // Recreated when null, because deserialization can skip field initializers and leave
            // the list empty.
            get { return this._queries ?? (this._queries = new List<IQuery>()); }
            set { this._queries = value; }
        }

        public static AtlasSnippet Create(params IQuery[] queries)
        {
            AtlasSnippet result = new AtlasSnippet();
            result.Queries.AddRange(queries);

            return result;
        }

        /// <summary>
        /// Snippets can be saved the first time directly to a file system, or can be temporarily stored in a programmatic property.
        /// </summary>
        [DataMember]
        public string LastFileName { get; set; }
    }
}
