/*
 * Data-contract record naming a saved query, the directory it sits in and the kind of location
 * holding it.
 */
namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class AtlasSavedQuery
    {
        [DataMember]
        public SavedQueryLocation Location { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Directory { get; set; }
    }
}
