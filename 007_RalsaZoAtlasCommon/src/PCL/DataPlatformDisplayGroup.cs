/*
 * Groups data platforms for display into just AX and OData.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum DataPlatformDisplayGroup
    {
        AX,

        OData
    }
}
