/*
 * A closed set of four configuration file kinds, numbered 0 to 3 in declaration order.
 */
namespace RalsaZo.Atlas.Common 
{
    public enum ConfigFileEnum { ServersList, UserGroups, LicensePool, UserKeysAllocation }
}
