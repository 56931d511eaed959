/*
 * Declares settings for authentication, cache saving, label location, licensing-server connection
 * and credentials. Save takes no arguments, so an implementation works from the values already set
 * on these properties.
 */
namespace RalsaZo.Atlas.Common.ConfigXml
{
    public interface IConfigXml
    {
        bool AuthenticationRequired { get; set; }

        bool SaveCache { get; set; }

        string LabelsLocation { get; set; }

        string LicensingServerName { get; set; }
        
        /// <summary>
        /// The licensing port is typed as a string, not a number.
        /// </summary>
        string LicensingServerPort { get; set; }

        string LicensingServerSpnIdentity { get; set; }

        string Username { get; set; }

        string Domain { get; set; }

        string Password { get; set; }

        string SpnIdentity { get; set; }

        void Save();
    }
}
