using RalsaZo.Atlas.Common.ServiceConfig;

namespace RalsaZo.Atlas.ServerServiceLibrary.Resources
{
    /// <summary>
    /// Installs, registers and removes the service of one data-platform group.
    /// </summary>
    public interface IInstall
    {
        void InstallService(IServiceConfig serverConfig, bool serviceStart = false);

        /// <summary>
        /// Returns zero for success.
        /// </summary>
        int UninstallService(IServiceConfig serviceConfig, bool removeClean = false);

        void ServiceRegister(IServiceConfig serviceConfig);
    }
}
