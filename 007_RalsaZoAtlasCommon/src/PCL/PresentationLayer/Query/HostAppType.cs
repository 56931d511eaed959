/*
 * Host application kinds. Excel is the only member, with value zero.
 */
namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query
{
    public enum HostAppType
    {
        Excel
    }
}
