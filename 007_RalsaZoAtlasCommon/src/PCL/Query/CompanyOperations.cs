/*
 * Reads, writes and strips the DataAreaId range filter and output field on a query's primary data
 * source, and finds the DataAreaId value in upload data. Field names match DataAreaId
 * case-insensitively in the current culture. Dictionary lookups use the key of a FieldString or
 * output field built for that name. Setting a non-empty value stores or reuses the filter, and an
 * empty value removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.Common.PCL.Query
{
    public static class CompanyOperations
    {
        public static FieldString CreateDataAreaIdFilter(IServerQuery query)
        {
            // Returns the filter found by GetDataAreaIdFilter or, when there is none, a new
            // FieldString named DataAreaId with an empty value on the primary data source.
            return GetDataAreaIdFilter(query) ?? new FieldString(query.PrimaryDataSource, "DataAreaId", string.Empty);
        }

        public static FieldString GetDataAreaIdFilter(IServerQuery serverQuery)
        {
            return serverQuery.GetRangeFields().FirstOrDefault(filter => IsDataAreaId(filter.Name));
        }

        public static bool IsDataAreaId(string fieldName)
        {
            return "DataAreaId".Equals(fieldName, StringComparison.CurrentCultureIgnoreCase);
        }
        
        public static string GetDataAreaId(IServerQuery query)
        {
            FieldString filter = GetDataAreaIdFilter(query);
            string str = string.Empty;
            if (filter != null)
            {
                // A null Value gives an empty string; any other value is returned through its
                // ToString.
                str = (filter.Value ?? string.Empty).ToString();
            }
            return str ?? string.Empty;
        }

        public static void SetDataAreaId(IServerQuery query, string dataAreaId)
        {
            if (query.PrimaryDataSource == null)
            {
                throw new NullReferenceException("Cannot set DataAreaId: DataSource is null");
            }

            FieldString newFS = new FieldString(query.PrimaryDataSource, "DataAreaId", dataAreaId);
            // Reusing an existing FieldString under the same key keeps its other attributes. An
            // entry of another Field type is ignored in favour of the new filter.
            if (query.PrimaryDataSource.RangeFields.ContainsKey(newFS.Key))
            {
                newFS = query.PrimaryDataSource.RangeFields[newFS.Key] as FieldString ?? newFS;
            }

            newFS.Attributes.Remove("RefersTo");
            // A null or empty id removes the filter, so SetDataAreaId(q, "") deletes the
            // DataAreaId entry. A non-empty id sets Value and writes the filter back under its
            // key.
            if (!String.IsNullOrEmpty(dataAreaId))
            {
                newFS.Value = dataAreaId;
                query.PrimaryDataSource.RangeFields[newFS.Key] = newFS;
            }
            else
            {
                query.PrimaryDataSource.RangeFields.Remove(newFS.Key);
            }
        }

        public static IEnumerable<FieldString> GetFiltersExceptDataAreaId(IServerQuery query)
        {
            return query.GetRangeFields().Where(filter => !IsDataAreaId(filter.Name));
        }

        public static IEnumerable<FieldString> GetFiltersExceptDataAreaId(DataSource ds)
        {
            // The DataAreaId filter is left out only when the data source has no
            // ParentFieldDataSourceKey. A data source with a parent key returns every FieldString
            // filter, DataAreaId included.
            if (string.IsNullOrEmpty(ds.ParentFieldDataSourceKey))
            {
                return ds.RangeFields.Values.OfType<FieldString>().Where(filter => !IsDataAreaId(filter.Name));
            }
            return ds.RangeFields.Values.OfType<FieldString>();
        }

        public static IEnumerable<FieldOutputField> GetOutputFieldsExceptDataAreaId(DataSource ds)
        {
            // Same rule as for filters: DataAreaId is hidden only on a data source without a
            // parent field key.
            if (string.IsNullOrEmpty(ds.ParentFieldDataSourceKey))
            {
                return ds.OutputFields.Values.Where(filter => !IsDataAreaId(filter.Name));
            }
            return ds.OutputFields.Values;
        }

        public static string GetDataAreaIdFromUploadData(IQueryResult data)
        {
            string dataAreaIdKey = Field.CreateFieldKey("DataAreaId", data.ServerQuery.PrimaryDataSource);
            // Only the first row is read, and InitReader must run before Read. Column names match
            // the DataAreaId key ignoring case. No rows, no matching column or a null value each
            // give an empty string.
            if (data.Count() > 0)
            {
                data.InitReader();
                if (data.Read())
                {
                    foreach (string key in data.ColumnNames)
                    {
                        if (key.Equals(dataAreaIdKey, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return (data.GetValue(key) ?? string.Empty).ToString();
                        }
                    }
                }
            }
            return string.Empty;
        }

        public static IEnumerable<string> GetUploadColumnsWithoutDataAreaId(IQueryResult data)
        {
            string dataAreaIdKey = Field.CreateFieldKey("DataAreaId", data.ServerQuery.PrimaryDataSource);
            // This match is case-sensitive, unlike the other lookups, so a column name that
            // differs from the key only in case is kept.
            return data.ColumnNames.Where(key => !key.Equals(dataAreaIdKey));
        }

        public static void ClearFiltersExceptDataAreaId(DataSource dataSource)
        {
            // ToList copies the matching fields first, because removing from a Dictionary while
            // enumerating it throws InvalidOperationException.
            foreach (Field f in dataSource.RangeFields.Values.Where(f => !IsDataAreaId(f.Name)).ToList())
            {
                dataSource.RangeFields.Remove(f.Key);
            }
        }

        public static FieldString GetOrCreateDataAreaIdFilter(IServerQuery query)
        {
            FieldString result = CreateDataAreaIdFilter(query);
            DataSource ds = query.PrimaryDataSource;
            // The direct cast throws InvalidCastException if a non-FieldString is stored under the
            // DataAreaId key. SetDataAreaId falls back to a new filter in that case.
            if (ds.RangeFields.ContainsKey(result.Key))
            {
                result = (FieldString) ds.RangeFields[result.Key];
            }
            return result;
        }

        private static FieldOutputField CreateDataAreaOutputField(IServerQuery query)
        {
            return FieldOutputField.Create(query.PrimaryDataSource, "DataAreaId", "DataAreaId", "String");
        }

        public static UploadColumn GetOrAddDataAreaUploadColumn(UploadTemplate template)
        {
            // A column counts as the DataAreaId column when its field name matches. If there is
            // none, one is built and inserted at position 0 of Columns.
            UploadColumn column = template.Columns.FirstOrDefault(col1 => IsDataAreaId(col1.Field.Name));
            if (column == null)
            {
                FieldOutputField fof = CreateDataAreaOutputField(template.Query);
                DataSource ds = template.Query.PrimaryDataSource;
                Dictionary<string, FieldOutputField> oldFOF = ds.OutputFields;
                // An output field already stored under the DataAreaId key is reused, so its
                // settings carry over into the new dictionary.
                if (oldFOF.ContainsKey(fof.Key))
                {
                    fof = oldFOF[fof.Key];
                    oldFOF.Remove(fof.Key);
                }
                // OutputFields is replaced by a new dictionary that receives DataAreaId first and
                // then the other entries from the old one.
                ds.OutputFields = new Dictionary<string, FieldOutputField> { };
                ds.OutputFields[fof.Key] = fof;
                foreach (var dsfl in oldFOF)
                {
                    ds.OutputFields[dsfl.Key] = dsfl.Value;
                }
                column = new UploadColumn(fof, -1);
                template.Columns.Insert(0, column);
            }
            return column;
        }
    }
}
