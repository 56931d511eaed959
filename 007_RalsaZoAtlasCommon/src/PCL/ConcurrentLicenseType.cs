/*
 * Two concurrent license kinds, Designer and Standard, with values zero and one.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum ConcurrentLicenseType
    {
        Designer,

        Standard
    }
}
