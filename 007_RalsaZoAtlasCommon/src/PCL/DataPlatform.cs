namespace RalsaZo.Atlas.Common.PCL
{
    public enum DataPlatform
    {
        /// <summary>
        /// Ax7 is zero, so an unset platform value reads as Ax7.
        /// </summary>
        Ax7,

        OData,

        // Used for retrieveing metadata through management service
        Management,

        // Used primarily for retrieival of cached items (ignored in web application and not to be surface in UI)
        Cache,

        MsSql,

        Unknown,

        ScopeDb,

        GP,

        AX2012
    }
}
