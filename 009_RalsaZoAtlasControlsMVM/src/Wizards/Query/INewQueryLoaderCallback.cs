/*
 * Lookups a query loader needs by connection name: a service, an entity by data source name, a
 * resolved label, the service list and a filter-generation flag.
 */
using RalsaZo.Atlas.Common.Metadata;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    public interface INewQueryLoaderCallback
    {
        ServiceViewModel GetService(string connectionName);
        Entity EntityByName(string connectionName, string dataSourceName);
        string ResolveLabel(string connectionName, string customLabel);
        bool IsLoadFilterGeneration();
        System.Collections.Generic.List<string> GetAvailableService();
    }
}
