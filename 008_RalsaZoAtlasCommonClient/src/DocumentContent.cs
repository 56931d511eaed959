/*
 * Bundles a name, location, selection address and client query into one object.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient {
    public class DocumentContent {
        public string Name { get; set; }
        public string Location { get; set; }
        public string SelectAddress { get; set; }
        public ClientQuery Query { get; set;  }
    }
}
