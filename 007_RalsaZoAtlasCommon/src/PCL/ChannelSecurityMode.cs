/*
 * Service channel security options, held in IServiceConfig.SecurityMode next to the certificate
 * and SPN settings.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum ChannelSecurityMode
    {
        ActiveDirectory,

        Certificate,

        None
    }
}
