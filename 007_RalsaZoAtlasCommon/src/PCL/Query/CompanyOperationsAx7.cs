/*
 * Variant of the DataAreaId helpers that uses the field name dataAreaId and reads a filter's value
 * through GetCriteria instead of Value. The name match ignores case in the current culture.
 * SetDataAreaId stores, reuses or removes the filter on the primary data source in the same way as
 * the other helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Common.PCL.Query
{
    public static class CompanyOperationsAx7
    {
        public static FieldString GetDataAreaIdFilter(IServerQuery serverQuery)
        {
            return serverQuery.GetRangeFields().FirstOrDefault(filter => IsDataAreaId(filter));
        }

        public static bool IsDataAreaId(Field field)
        {
            return IsDataAreaId(field.Name);
        }

        public static bool IsDataAreaId(string fieldName)
        {
            return "dataAreaId".Equals(fieldName, StringComparison.CurrentCultureIgnoreCase);
        }

        public static string GetDataAreaIdFromFilter(IServerQuery query)
        {
            FieldString filter = GetDataAreaIdFilter(query);
            string str = string.Empty;
            if (filter != null)
            {
                // GetCriteria's result is passed through, and a null from it becomes an empty
                // string on return.
                str = filter.GetCriteria();
            }
            return str ?? string.Empty;
        }

        public static void SetDataAreaId(IServerQuery query, string currentCompany)
        {
            if (query.PrimaryDataSource == null)
            {
                throw new NullReferenceException("Cannot set DataAreaId: DataSource is null");
            }

            FieldString newFS = new FieldString(query.PrimaryDataSource, "dataAreaId", currentCompany);
            if (query.PrimaryDataSource.RangeFields.ContainsKey(newFS.Key))
            {
                newFS = query.PrimaryDataSource.RangeFields[newFS.Key] as FieldString ?? newFS;
            }

            newFS.Attributes.Remove("RefersTo");
            // A null or empty company removes the filter. Otherwise the reused or new filter gets
            // the value and is written back under its key.
            if (!String.IsNullOrEmpty(currentCompany))
            {
                newFS.Value = currentCompany;
                query.PrimaryDataSource.RangeFields[newFS.Key] = newFS;
            }
            else
            {
                query.PrimaryDataSource.RangeFields.Remove(newFS.Key);
            }
        }
    }
}
