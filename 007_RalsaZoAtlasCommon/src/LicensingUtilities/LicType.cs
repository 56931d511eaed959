/*
 * Lists the eight license kinds, Trial through PaaSExemption, numbered from zero.
 */
namespace RalsaZo.Atlas.Common.LicensingUtilities
{
    public enum LicType
    {
        Trial,
        Partner,
        Customer,
        Provisional,
        Training,
        Subscription,
        Development,
        PaaSExemption
    }
}
