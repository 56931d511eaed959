/*
 * Gives upload consolidation add-ins a narrow view of the controller. Each interface member is
 * implemented explicitly and forwards straight to the controller or its core, so an add-in can
 * look up entities, resolve enum text to numbers, get a reference resolver and compare named-range
 * addresses. Because the members are explicit, they can only be reached through an
 * IUploadDataConsolidationAddInHost reference.
 */
using System.Collections.Generic;
using RalsaZo.Atlas.Client.Shared;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient.AddIn.Upload;
using RalsaZo.Atlas.CommonClient.AddIn.Common;

namespace RalsaZo.Atlas.Controls.MVM
{
    public class UploadDataConsolidationAddInHost : IUploadDataConsolidationAddInHost
    {
        /// <summary>
        /// The controller is held for the object's lifetime, and Core is read on each call rather
        /// than cached.
        /// </summary>
        private readonly IAtlasController _atlas;

        public UploadDataConsolidationAddInHost(IAtlasController atlas)
        {
            _atlas = atlas;
        }

        Entity IUploadDataConsolidationAddInHost.EntityByName(string connectionName, string tableName)
        {
            return _atlas.EntityByName(connectionName, tableName);
        }

        List<int> IUploadDataConsolidationAddInHost.ResolveEnum(string connectionName, List<string> stringValue, string entityFieldAttribute)
        {
            return _atlas.ResolveEnum(connectionName, stringValue, entityFieldAttribute);
        }

        ReferenceResolverBase IUploadDataConsolidationAddInHost.GetReferenceResolver()
        {
            return _atlas.Core.GetReferenceResolver();
        }

        bool IUploadDataConsolidationAddInHost.IsSameNamedRange(string address1, string address2)
        {
            return _atlas.Core.IsSameNamedRange(address1, address2);
        }

    }
}
