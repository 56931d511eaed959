/*
 * Gathers the string constants for server licensing: the config file name, user-facing exception
 * messages, configuration node names and a two-part name format. Because they are const, callers
 * compile the values in, so changing one requires rebuilding every assembly that references it.
 */
namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared.Constants
{
    public static class ServerLicensing
    {
        public const string SERVER_LICENSING_CONFIG_FILENAME = "Config.xml";
        public const string SERVER_NOT_IN_LIST_EXCEPTION_MSG = "The Atlas Server that you are connected to is not in the list of servers defined in the Management Studio." +
                                                               "Please add the server using the Management Studio.";
        public const string USER_NOT_ALLOCATED_LICENSE_KEY_EXCEPTION_MSG = "A license has not been allocated to you. Please contact your administrator.";
        public const string USER_ALLOCATED_A_DIFFERENT_LICENSE_KEY_EXCEPTION_MSG = "You have been allocated a different license key. Please reactivate.";
        public const string CONCURRENT_KEY_MISMATCH_EXCEPTION_MSG = "Your concurrent key must match the concurrent license key in the Management Studio.";
        public const string CONCURRENT_LICENSE_LIMIT_REACHED_EXCEPTION_MSG = "You have reached the concurrent license limit. Please purchase more concurrent licenses or log other users off.";
        public const string LICENSE_KEY_ENTERED_IS_NOT_A_VALID_CONCURRENT_KEY_MSG = "The license key entered in the Management Studio is not a valid concurrent key.";
        public const string LICENSE_KEY_ENTERED_IS_NOT_MEANT_FOR_MANAGEMENT_SERVICE = "Please use a license key intended for the management service.";
        /// <summary>
        /// Composite format string: {0} must be supplied through string.Format, and if the string
        /// is used unformatted the braces appear literally in the message.
        /// </summary>
        public const string LICENSE_KEY_ENTERED_IS_NOT_MEANT_FOR_0_SERVICE = "Please use a license key intended for {0}.";
        /// <summary>
        /// Follows the same single-placeholder pattern; for example, formatting with "Reporting"
        /// gives "A license key has not been allocated to Reporting.".
        /// </summary>
        public const string LICENSE_KEY_NOT_ALLOCATED_TO_SERVICE = "A license key has not been allocated to {0}.";
        public const string ACTIVATION_REQUIRED = "Your copy of Atlas requires activation.";

        public const string ATLAS_CONFIGURATION_NODE = "AtlasConfiguration";
        public const string CLIENT_SIDE_AUTHENTICATION_NODE = "ClientSideAuthentication";
        public const string CHANNEL_SECURITY_MODE_NODE = "ChannelSecurityMode";
        public const string CERT_SUBJECT_NAME_NODE = "CertificateSubjectName";
        public const string DISABLE_SECURITY_NODE = "DisableSecurity";
        public const string INACTIVITY_TIMEOUT = "InactivityTimeout";

        /// <summary>
        /// Joins two values with an @; for example, string.Format(SERVER_NAME_AND_PORT, "lic01",
        /// "8000") gives "lic01@8000".
        /// </summary>
        public const string SERVER_NAME_AND_PORT = "{0}@{1}";
        public const string LICENSE_KEY_ALREADY_ALLOCATED = "License key is already allocated to another service.";
        public const string SERVICE_ID_NOT_FOUND = "Service ID not found.";

    }
}
