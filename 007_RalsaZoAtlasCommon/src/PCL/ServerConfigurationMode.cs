/*
 * Server setup modes: NewServerWizard or ConfigureServer.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum ServerConfigurationMode
    {
        NewServerWizard,

        ConfigureServer
    }
}
