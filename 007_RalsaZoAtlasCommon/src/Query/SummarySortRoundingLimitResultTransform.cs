using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common.Reporting;

namespace RalsaZo.Atlas.Common.Query
{
    public class SummarySortRoundingLimitResultTransform
    {
        /// <summary>
        /// Sort sequence is fixed for classic mode so we need to know mode in order to enforce sort settings.
        /// </summary>
        public SummarySortRoundingLimitResultTransform(IServerQuery query, bool isClassicAx)
        {
            IsClassicAx = isClassicAx;

            Query = query;
            HasAggregation = Query.HasAggregation();
            HasSort = Query.Fields.Any(field => field.SortOrder != SortOrder.None);
            HasDateRounding = Query.Fields.Any(field => field.DataRounding != DataRoundingType.None);
            HasRecordLimit = Query.RecordLimit.HasValue;

            // store query transform operation options temporarily to avoid checking query across different methods
            Options = CheckQuery(query);
        }

        private QueryResultTransformOptions Options { get; set; }
        private bool IsClassicAx { get; set; }

        private QueryResultTransformOptions CheckQuery(IServerQuery query)
        {
            var hasDateRounding = query.Fields.Any(f => f.DataRounding != DataRoundingType.None);
            var hasAggregation = query.HasAggregation();
            var hasSortOrder = query.Fields.Any(f => f.SortOrder != SortOrder.None);
            var hasRecordLimit = query.RecordLimit.HasValue;

            var isRoundDate = hasDateRounding;
            bool isAggregate;
            bool isSort;
            bool hasApplyRecordLimit;

            
            // In classic mode, aggregation happens here only when it is paired with a sort order
            // or date rounding. Otherwise date rounding alone is enough to trigger it.
            if (IsClassicAx)
            {
                isAggregate = hasAggregation && hasSortOrder || hasAggregation && hasDateRounding;
            } 
            else
            {
                isAggregate = hasDateRounding || hasAggregation;
            }
            
            // Sorting and record limits are applied here only when the rows are aggregated here as
            // well.
            isSort = isAggregate && hasSortOrder;
            hasApplyRecordLimit = isAggregate && hasRecordLimit;

            return new QueryResultTransformOptions
            {
                IsRoundDate = isRoundDate,
                IsAggregate = isAggregate,
                IsApplyRecordLimit = hasApplyRecordLimit,
                IsSort = isSort
            };
        }

        public IQueryResult Transform(IQueryResult queryResult)
        {
            // use stored options to check whether transform operation is required at current location
            var isRoundDate = Options.IsRoundDate;
            var isAggregate = Options.IsAggregate;
            var isSort = Options.IsSort;
            var isApplyRecordLimit = Options.IsApplyRecordLimit;

            // The order is round, aggregate, sort, then limit. Rounding comes first so rounded
            // dates group together, and the limit comes last so it trims the sorted rows.
            if (isRoundDate)
            {
                ApplyDateRounding(queryResult, Query);
            }
            if (isAggregate)
            {
                // AggregateResult returns a new result object, so the reference must be
                // reassigned. The other steps change the result in place.
                queryResult = AggregateResult(queryResult, Query);
            }
            if (isSort)
            {
                SortResult(queryResult, Query);
            }
            if (isApplyRecordLimit)
            {
                ApplyRecordLimit(queryResult, Query);
            }

            return queryResult;
        }

        public bool IsApplyRecordLimitAfterPostProcess => Options.IsApplyRecordLimit;

        private bool HasRecordLimit { get; set; }

        private bool HasDateRounding { get; set; }

        private bool HasSort { get; set; }

        private bool HasAggregation { get; set; }

        private IServerQuery Query { get; set; }

        private class QueryResultTransformOptions
        {
            public bool IsRoundDate { get; set; }
            public bool IsAggregate { get; set; }
            public bool IsSort { get; set; }
            public bool IsApplyRecordLimit { get; set; }
        }

        internal class SortProperty
        {
            public string SortOrder { get; set; }
            public string Key { get; set; }
        }


        private static void ApplyRecordLimit(IQueryResult queryResult, IServerQuery query)
        {
            // Apply record limit - to improve performance if set to 0
            var recordLimitString = string.Empty;

            // This is the normal line count / record limit for the entire dataset.
            if (query.Attributes.TryGetValue(AtlasQueryAttributeName.RecordLimit, out recordLimitString))
            {
                int recordLimit;
                if (int.TryParse(recordLimitString, out recordLimit))
                {


                    // A limit larger than the row count leaves the rows unchanged. For example,
                    // 100 rows with a limit of 40 keeps rows 0 to 39.
                    var difference = queryResult.Count() - recordLimit;
                    if (difference > 0)
                        queryResult.RemoveRange(recordLimit, difference);


                }
            }



            /// make the same adjustments for CardView pagination - if this exists.



            var pageLimitString = string.Empty;
            var pageStartString = string.Empty;

            //This is a per page limit - Needed for pagination on the CardView
            //If we have a page limit fnd it and set it.
            if (query.Attributes.TryGetValue(AtlasQueryAttributeName.PageLimit, out pageLimitString))
            {     //As we have a page limit attempt the extract it.
                int pageLimit;
                //Try and extract and parse the Page limit/ Step.
                if (int.TryParse(pageLimitString, out pageLimit))
                {
                    //We have a StartIndex value as well
                    if (query.Attributes.TryGetValue(AtlasQueryAttributeName.PageStartIndex, out pageStartString))
                    {
                        //Must have been SQL 0 based, but now we need it as AX, because we are rebasing it to AX.
                        int pageStartIndex;
                        //Parse out the start index
                        if (int.TryParse(pageStartString, out pageStartIndex))
                        {

                            //Subtract one. AX OFFSET is 0 based, which would mean the page below would overlap
                            pageStartIndex = Math.Min(Math.Max(pageStartIndex - 1, 0), queryResult.Count());
                            //Chop out the records before our required starting point.

                            queryResult.RemoveRange(0, pageStartIndex);

                            var pageLimit2 = pageLimit;

                            //Now we need the difference between how many records we have left and page limit, exclude those records
                            var difference = queryResult.Count() - pageLimit2;
                            if (difference > 0)
                                queryResult.RemoveRange(pageLimit2, difference);

                        }

                    }

                }
            }
        }
        private static void SortResult(IQueryResult queryResult, IServerQuery query)
        {

            //Get the columns to sort by.
            var sortProperties = ExtractSortProperties(query);

            if (sortProperties.Count > 0)
            {
                // create DataTable for sorting and convert it back to query result after sort operation
                var sortedDataTable = QueryResultOperations.ToDataTable(queryResult, query);

                var sortString = string.Empty;
                var counter = 0;

                foreach (var sortProperty in sortProperties)
                {
                    // ASC or DESC depending on the sort command
                    sortString = $"{sortString} {sortProperty.Key} {(sortProperty.SortOrder.Equals(SortOrder.Ascending.ToString()) ? "ASC" : "DESC")}";
                    counter++;
                    if (counter < sortProperties.Count) sortString += ",";
                }

                // perform actual sort on the data table
                sortedDataTable.DefaultView.Sort = sortString;
                // ToTable materialises the view in sorted order. The original result is then
                // cleared and refilled from that table.
                var newDataTable = sortedDataTable.DefaultView.ToTable();


                queryResult.Clear();
                QueryResultOperations.CopyFromDataTable(queryResult, newDataTable);

            }

 
        }

        private static List<SortProperty> ExtractSortProperties(IServerQuery query)
        {
            var processedSortProperties = new List<SortProperty>();

            // have to be in order as they are added in UI
            foreach (var sortProperty in query.Fields)
            {
                if (!sortProperty.SortOrder.Equals(SortOrder.None))
                {
                    var sortItem = new SortProperty
                    {
                        Key = sortProperty.Key,
                        SortOrder = sortProperty.SortOrder.ToString()
                    };

                    processedSortProperties.Add(sortItem);
                }
            }
            return processedSortProperties;
        }

        public static IQueryResult AggregateResult(IQueryResult queryResult, IServerQuery query)
        {
            var ds = query.PrimaryDataSource;

            // This is to identify if we are dealing with a normal record as opposed to one that needs summary.
            var aggFields =
                (from field in query.Fields
                 where
                     field.Aggregation != Aggregation.Sum &&
                     field.Aggregation != Aggregation.Count
                 select field.Key).Distinct().ToList();

            //Probably need a list of all fields that we are interested in.
            var sumFields = (from field in ds.OutputFields.Values
                             where
                                 field.Aggregation == Aggregation.Sum ||
                                 field.Aggregation == Aggregation.Count
                             select field.Key).ToList();

            var hashtable = new Dictionary<string, Dictionary<string, object>>();

            queryResult.InitReader();
            while (queryResult.Read())
            {


                var sb = new StringBuilder();
                foreach (var key in aggFields)
                {
                    // Values are formatted with the invariant culture and joined by ".". For
                    // example, "A" and "1" give "A.1.". Values that themselves contain a dot can
                    // produce the same key.
                    sb.Append(queryResult.GetStringValue(key, System.Globalization.CultureInfo.InvariantCulture, ""));
                    sb.Append(".");
                }

                var concatenatedHashKey = sb.ToString();

                if (hashtable.ContainsKey(concatenatedHashKey))
                {
                    var row = hashtable[concatenatedHashKey];

                    foreach (var @field in sumFields)
                    {
                        var rowValue = row[field];

                        // Decimal and double sums are accumulated as decimal. An int or long sum
                        // is added as the same type, so the incoming value must have that exact
                        // type or the unboxing cast throws.
                        if (rowValue is decimal || rowValue is Double)
                        {
                            var addnl = Convert.ToDecimal(queryResult.GetValue(field));
                            row[field] = Convert.ToDecimal(rowValue) + addnl;
                        }
                        else if (rowValue.GetType().Equals(typeof(int)))
                        {
                            row[field] = (int)rowValue + (int)queryResult.GetValue(field);
                        }
                        else if (rowValue.GetType().Equals(typeof(long)))
                        {
                            row[field] = (long)rowValue + (long)queryResult.GetValue(field);
                        }


                    }
                }
                else
                {
                    // The first row of each group is stored with all its columns, and later rows
                    // add only to the Sum and Count fields.
                    var columns = new Dictionary<string, object>();

                    foreach (var key in queryResult.ColumnNames)
                    {
                        columns.Add(key, queryResult.GetValue(key));

                    }


                    hashtable.Add(concatenatedHashKey, columns);
                }


            }



            return new QueryResult(queryResult.ServerQuery, hashtable.Values);
        }

        private static void ApplyDateRounding(IQueryResult queryResult, IServerQuery query)
        {
            DataRounding dateRounder = null;
            var fields = query.PrimaryDataSource.OutputFields.Values;

            foreach (var fof in fields)
            {
                var roundingType = DataRoundingType.None;
                var key = fof.Key;
                foreach (var field in query.Fields)
                {
                    // The rounding type starts at None and keeps only a smaller enum value, so
                    // None must be the largest value for any rounding to be picked.
                    if (key.Equals(field.Key) && field.DataRounding < roundingType)
                    {
                        // use the smallest dataRounding value
                        roundingType = field.DataRounding;
                    }
                }

                if (!roundingType.Equals(DataRoundingType.None))
                {
                    if (dateRounder == null)
                    {
                        // delay creation of the DataRounding object until it is needed
                        dateRounder = new DataRounding(new PeriodResult());
                    }

                    // Round returns a result that is only assigned locally. The caller keeps its
                    // own reference, so any change it sees must come from Round changing the
                    // object in place.
                    queryResult = dateRounder.Round(queryResult, key, roundingType);
                }
            }
        }


    }
}
