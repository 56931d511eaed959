/*
 * Holds fixed file names for connection settings, user groups, the license pool, user license key
 * allocations and the management studio config. Only the user group name has no extension.
 */
namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared.Constants
{
    public static class File
    {
        public const string CONNECTION_SETTINGS_FILE_NAME = "LicenseServer.connectionsettings";

        public const string USER_GROUP_FILE_NAME = "UserGroups";

        public const string LICENSE_POOL_FILENAME = "LicensePool.managementservicesettings";

        public const string USER_LICENSE_KEY_ALLOCATION_FILE_NAME = "UserKeysAllocation.managementservicesettings";

       public const string AMS_CONFIG_FILENAME = "Config.managementstudiosettings";
    }
}
