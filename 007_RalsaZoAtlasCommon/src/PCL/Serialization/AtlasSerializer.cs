/*
 * Exposes one shared AtlasDataContractSerializer, a class that keeps no per-instance state.
 */
using RalsaZo.Atlas.Common.ConfigXml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace RalsaZo.Atlas.Common.PCL.Serialization
{
    public static class AtlasSerializer
    {
        public static AtlasDataContractSerializer Xml { get; } = new AtlasDataContractSerializer();
    }
}
