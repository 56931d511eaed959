/*
 * Renames a client query while updating references to its old title, and normalises cache names so
 * they are non-empty and carry a cache suffix.
 */
using System;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Common.Extensions
{
    public static class QueryHelper
    {
        public static void RenameAndUpdateReference(this ClientQuery query, string newName)
        {
            // The references must be updated while ContentControlTitle still holds the old name.
            // If the assignment ran first, both names passed here would be the new one.
            ReferenceOperations.UpdateReferencesInClientQuery(query.ContentControlTitle, newName, query);
            query.ContentControlTitle = newName;
        }

        public static string ValidateCacheName(string cacheName)
        {
            cacheName = cacheName ?? string.Empty;
            cacheName = UniqueNameResolver.ReplaceInvalidCharacters(cacheName);
            if (string.IsNullOrEmpty(cacheName))
            {
                cacheName = "Local";
            }
            // The match ignores case and can occur anywhere in the name. If cleaning leaves
            // "Sales", the result is "Sales_Cache", while "my_CACHE" is returned unchanged. An
            // empty cleaned name becomes "Local_Cache".
            if (cacheName.IndexOf("_cache", StringComparison.InvariantCultureIgnoreCase) < 0)
            {
                cacheName = cacheName + "_Cache";
            }
            return cacheName;
        }
    }
}
