namespace RalsaZo.Atlas.Common.Email
{
    /// <summary>
    /// SMTP settings and the address book cache are stored separately. Call AddressBookCacheExists
    /// before LoadAddressBookCache, because this interface defines no result for loading a cache
    /// that is absent.
    /// </summary>
    public interface IAtlasEmailServerIO
    {
        /// <summary>
        /// Save the SMTP server settings
        /// </summary>
        /// <param name="settings"></param>
        void SaveSettings(AtlasEmailServerSettings settings);

        /// <summary>
        /// Load the SMTP Server Settings
        /// </summary>
        /// <returns></returns>
        AtlasEmailServerSettings LoadSettings();

        /// <summary>
        /// Save the email address book in memory to disk
        /// </summary>
        /// <param name="addressBook"></param>
        void SaveAddressBookCache(EmailAddressBook addressBook);

        /// <summary>
        /// Check whether the address book exists on disk
        /// </summary>
        /// <returns></returns>
        bool AddressBookCacheExists();

        /// <summary>
        /// Load the email address book from disk
        /// </summary>
        /// <returns></returns>
        EmailAddressBook LoadAddressBookCache();

        /// <summary>
        /// Delete the email address book from disk
        /// </summary>
        void DeleteAddressBookCache();
    }
}
