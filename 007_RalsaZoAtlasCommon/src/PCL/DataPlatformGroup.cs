namespace RalsaZo.Atlas.Common.PCL
{
    /// <summary>
    /// na is first, so it is the value of an unset group, and it also marks source types that match
    /// no group.
    /// </summary>
    public enum DataPlatformGroup
    {
        /// <summary>
        /// This value is returned if the datasource type is not one of the following
        /// </summary>
        na,

        /// <summary>
        /// XPO,Table,View,Query,EFDBTable,QueryCache
        /// </summary>
        AX,

        /// <summary>
        /// AXTable,AXView,OVQ,OVQCache,DV,D365Q,D365T
        /// </summary>
        OData,

        /// <summary>
        /// EntityMoniker,AXEnum,AXConfigKey,AXBaseEnum,AXEDT
        /// </summary>
        Management,

        Generic
    }
}
