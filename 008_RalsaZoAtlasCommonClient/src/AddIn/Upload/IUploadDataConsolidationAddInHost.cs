using System.Collections.Generic;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.CommonClient.AddIn.Common;

namespace RalsaZo.Atlas.CommonClient.AddIn.Upload
{
    /// <summary>
    /// What UploadDataConsolidation needs from the add-in.
    /// </summary>
    public interface IUploadDataConsolidationAddInHost
    {
        Entity EntityByName(string connectionName, string tableName);

        /// <summary>
        /// Enum values of the given texts, in the same order; -1 where a text matches no value.
        /// </summary>
        List<int> ResolveEnum(string connectionName, List<string> values, string enumType);

        ReferenceResolverBase GetReferenceResolver();

        bool IsSameNamedRange(string address1, string address2);
    }
}
