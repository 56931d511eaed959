/*
 * Adapts IAtlasController to the loader callback interface by forwarding each request. Service
 * names come from the controller's service list, and services, entities and column labels come
 * from its lookups. Filter generation is reported as enabled only when the controller's
 * State.IsExcel is true.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.Metadata;


namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
    public class AtlasNewQueryLoaderCallback : INewQueryLoaderCallback
    {
        public AtlasNewQueryLoaderCallback(IAtlasController atlas)
        {
            Atlas = atlas;
        }

        IAtlasController Atlas { get; }
        public List<string> GetAvailableService()
        {
            return Atlas.Services.Select(srv => srv.Name).ToList();
        }

        public ServiceViewModel GetService(string connectionName)
        {
            return Atlas.GetService(connectionName);
        }

        public Entity EntityByName(string connectionName, string dataSourceName)
        {
            return Atlas.EntityByName(connectionName, dataSourceName);
        }

        public string ResolveLabel(string connectionName, string customLabel)
        {
            return Atlas.ResolveColumnLabel(connectionName, customLabel);
        }

        public bool IsLoadFilterGeneration()
        {
            return Atlas.State.IsExcel;
        }
    }
}
