namespace RalsaZo.Atlas.Common.PCL.Serialization
{
    public static class AtlasSerializer
    {
        /// <summary>
        /// One shared XML serializer instance; it keeps no state between calls.
        /// </summary>
        public static AtlasDataContractSerializer Xml { get; } = new AtlasDataContractSerializer();
    }
}
