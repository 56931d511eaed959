/*
 * Describes a client-side query for data contract serialization: a UnionQuery tree plus titles,
 * refresh flags, metadata, context dataviews and a keyed bag of complex attributes. The private
 * constructor seeds the tree with one MasterQuery holding one ServerQuery. Collection members are
 * created on demand in their getters, because the serializer does not run constructors or field
 * initializers and can leave them null. FilterGenerationTemplate has no field of its own; it is an
 * entry in ComplexAttributes, so it is serialized with that dictionary.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query.FilterGeneration;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.Utils;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query
{
    /// <summary>
    /// IsReference keeps a shared object as one instance across serialization, and the known types
    /// let a LabelPresentation or FilterGenerationTemplate be stored where a base or interface type
    /// is declared.
    /// </summary>
    [DataContract(Namespace = "http://www.uploader.example/JetUploader10", IsReference = true)]
    [KnownType(typeof(LabelPresentation))]
    [KnownType(typeof(FilterGenerationTemplate))]
    public class ClientQuery : IQuery
    {
        /// <summary>
        /// Each new instance starts with a one-branch tree: the UnionQuery holds a MasterQuery
        /// created with false, and that holds one ServerQuery.
        /// </summary>
        private ClientQuery()
        {
            UnionQuery = new UnionQuery();
            var masterQuery = new MasterQuery(false);
            var serverQuery = new ServerQuery();
            masterQuery.AddServerQuery(serverQuery);
            UnionQuery.AddMasterQuery(masterQuery);
        }

        [DataMember] private List<Dataview> _contextQueries;
        private UnionQuery _unionQuery;

        [DataMember]
        public UnionQuery UnionQuery
        {
            get
            {
                return _unionQuery;
            }
            set { _unionQuery = value; }
        }

        [DataMember]
        public string ContentControlTitle { get; set; }

        /// <summary>
        /// It has no DataMember attribute, so it is not serialized and is null after a round trip.
        /// </summary>
        public bool[] ExpansionState { get; set; }

        public List<Dataview> ContextQueries
        {
            get { return _contextQueries ?? (_contextQueries = new List<Dataview>()); }
            set { _contextQueries = value; }
        }

        [DataMember] private List<string> _outputObjects = new List<string>();

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public bool IsRefreshOnOpen { get; set; }

        [DataMember]
        public bool IsManualRefresh { get; set; }

        [DataMember]
        public MetaData MetaData { get; set; }

        [OnDeserialized]
        void OnDeserialized(StreamingContext context) => UnionQuery = UnionQuery;

        [DataMember] private Dictionary<string, IClientQueryAttribute> _complexAttributes;

        public Dictionary<string, IClientQueryAttribute> ComplexAttributes
        {
            get { return _complexAttributes ?? (_complexAttributes = new Dictionary<string, IClientQueryAttribute>()); }
            set { _complexAttributes = value; }
        }

        public FilterGenerationTemplate FilterGenerationTemplate
        {
            get
            {
                IClientQueryAttribute result;
                // Returns null both when the key is missing and when its value is some other
                // IClientQueryAttribute type.
                return ComplexAttributes.TryGetValue("FilterTemplate", out result)
                    ? result as FilterGenerationTemplate
                    : null;
            }
            set
            {
                // Because the entry is removed first, assigning null clears it instead of storing
                // a null value.
                ComplexAttributes.Remove("FilterTemplate");
                if (value != null)
                    ComplexAttributes["FilterTemplate"] = value;
            }
        }
       
    }
}
