/*
 * Splits an upload statement's data into one SplitTemplate per distinct value of a chosen column,
 * comparing values case-insensitively. Journal header and journal line queries take a two-result
 * path that pairs header rows with line rows. Any other query takes a path that uses only the
 * first result. Both paths wrap rows in GroupResult, group them, and give each group an
 * ObjectCopier clone of the upload query together with its own data. When GetSubContentAddress is
 * set and the return location's item count equals the number of rows, each clone's return location
 * is narrowed to that group's rows. Everything is lazy until SplitTask calls ToList.
 */
namespace RalsaZo.Atlas.CommonClient.AddIn.Upload.UploadSplitter
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using RalsaZo.Atlas.Common;
    using RalsaZo.Atlas.Common.PCL;
    using RalsaZo.Atlas.Common.PCL.Batch.Statements;
    using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
    using RalsaZo.Atlas.Common.PCL.Query;

    public class UploadTaskSplitter
    {
        /// <summary>
        /// With no delegates, the content count is taken as 1 and return locations are never
        /// rewritten.
        /// </summary>
        public UploadTaskSplitter()
        {
        }

        /// <summary>
        /// GetContentCount reports how many items a return location holds, and GetSubContentAddress
        /// builds an address for an inclusive offset range of it. Only GetSubContentAddress is
        /// needed for rewriting; if GetContentCount is null, the count is assumed to be 1.
        /// </summary>
        public UploadTaskSplitter(GetContentCountDelegate getContentCount, GetSubContentAddressDelegate getSubContentAddress)
        {
            GetContentCount = getContentCount;
            GetSubContentAddress = getSubContentAddress;
        }

        public delegate int GetContentCountDelegate(string contentAddress);

        public delegate string GetSubContentAddressDelegate(string contentAddress, int startOffset, int endOffset);

        private GetContentCountDelegate GetContentCount { get; }

        private GetSubContentAddressDelegate GetSubContentAddress { get; }

        /// <summary>
        /// InitReader runs each time the sequence is enumerated, and each row yields a new
        /// dictionary mapping every column name to its value.
        /// </summary>
        private IEnumerable<Dictionary<string, object>> Enumerate(IQueryResult result)
        {
            result.InitReader();
            while (result.Read())
            {
                var dict = new Dictionary<string, object>();
                foreach (var column in result.ColumnNames)
                {
                    dict[column] = result.GetValue(column);
                }

                yield return dict;
            }
        }

        /// <summary>
        /// Forces the lazy pipeline, so the exceptions from the journal checks are raised here,
        /// inside ToList.
        /// </summary>
        public SplitResult SplitTask(UploadStatement task, List<IQueryResult> dataList)
        {
            var ss = InternalSplit(task, dataList);
            return new SplitResult() { SplitItems = ss.ToList() };
        }

        private IEnumerable<SplitTemplate> InternalSplit(UploadStatement task, List<IQueryResult> dataList)
        {
            var uploadQuery = task.UploadQuery;

            foreach (var splitTemplate in this.SplitByColumn(task, dataList, uploadQuery))
            {
                yield return splitTemplate;
            }
        }

        /// <summary>
        /// The split column comes from the statement's SplitByColumnFieldKey. Journal queries read
        /// dataList[0] and dataList[1], while other queries read only dataList[0].
        /// </summary>
        private IEnumerable<SplitTemplate> SplitByColumn(UploadStatement task, List<IQueryResult> dataList, UploadQuery uploadQuery)
        {
            var column = task.SplitByColumnFieldKey;

            if (IsJournal(uploadQuery))
            {
                foreach (var splitTemplate in this.SplitByColumnJournal(dataList, uploadQuery, column))
                {
                    yield return splitTemplate;
                }
            }
            else
            {
                foreach (var splitTemplate in this.SplitByColumnMainTable(dataList, uploadQuery, column))
                {
                    yield return splitTemplate;
                }
            }
        }

        private IEnumerable<SplitTemplate> SplitByColumnMainTable(List<IQueryResult> dataList, UploadQuery uploadQuery, string splitColumnKey)
        {
            // Each row keeps its zero-based index, which later selects range criteria and return
            // offsets. A row without the split column makes GetRecordCellValue throw
            // KeyNotFoundException.
            var groupPairs = Enumerate(dataList[0]).Select((row, index) =>
            {
                return new GroupResult(index, GetRecordCellValue(row, splitColumnKey), row);
            });
            foreach (var splitTemplate in this.CreateSubTemplates(uploadQuery, dataList[0], groupPairs))
            {
                yield return splitTemplate;
            }
        }

        private IEnumerable<SplitTemplate> SplitByColumnJournal(List<IQueryResult> dataList, UploadQuery uploadQuery, string splitColumnKey)
        {
            // Journal queries must have exactly two templates. Template 0 is matched with
            // dataList[0] as the header, and template 1 with dataList[1] as the lines.
            if (uploadQuery.UploadTemplates.Count != 2)
            {
                var b = new StringBuilder();
                b.AppendLine("Journal uploads must have a header and line");
                b.AppendLine($"Number of templates: {uploadQuery.UploadTemplates.Count}");
                throw new Exception(b.ToString());
            }

            var headerQuery = uploadQuery.UploadTemplates[0];
            var headerData = dataList[0];
            var lineQuery = uploadQuery.UploadTemplates[1];
            var lineData = dataList[1];

            var headerColumn = headerQuery.GetColumn(splitColumnKey);
            var lineColumn = lineQuery.GetColumn(splitColumnKey);

            // If both templates contain the split column, the header wins. The lines are used only
            // when the header lacks it.
            if (headerColumn != null)
            {
                foreach (var splitTemplate in this.SplitByColumnJournalHeader(uploadQuery, splitColumnKey, headerData, lineData))
                {
                    yield return splitTemplate;
                }
            }
            else if (lineColumn != null)
            {
                foreach (var splitTemplate in this.SplitByColumnJournalLine(uploadQuery, splitColumnKey, headerData, lineData))
                {
                    yield return splitTemplate;
                }
            }
            else
            {
                var b = new StringBuilder();
                b.Append($"Split column not found in header nor lines: {splitColumnKey}");
                throw new Exception(b.ToString());
            }
        }

        private IEnumerable<SplitTemplate> SplitByColumnJournalLine(
            UploadQuery uploadQuery,
            string splitColumnKey,
            IQueryResult headerData,
            IQueryResult lineData)
        {
            if (headerData.Count() == 1)
            {
                var header = Enumerate(headerData).First();
                var groupPairs = Enumerate(lineData).Select((line, index) =>
                {
                    return new GroupResult(index, GetRecordCellValue(line, splitColumnKey), header, line);
                });
                foreach (var splitTemplate in this.CreateSubJournalTemplate(groupPairs, uploadQuery, lineData.Count()))
                {
                    yield return splitTemplate;
                }
            }
            else 
            {
                // With several headers, Zip pairs header i with line i, so the two record counts
                // must be equal.
                if (headerData.Count() == lineData.Count())
                {
                    var groupPairs = Enumerate(headerData).Select((header, index) =>
                    {
                        return new { Index = index, HeaderRow = header };
                    }).Zip(Enumerate(lineData), (header, line) =>
                    {
                        return new GroupResult(header.Index, GetRecordCellValue(line, splitColumnKey), header.HeaderRow, line);
                    });
                    foreach (var splitTemplate in this.CreateSubJournalTemplate(groupPairs, uploadQuery, headerData.Count()))
                    {
                        yield return splitTemplate;
                    }
                }
                else
                {
                    var b = new StringBuilder();
                    b.AppendLine("Number of Header and Lines records do not match");
                    b.AppendLine($"Header records: {headerData.Count()}");
                    b.AppendLine($"Line records: {lineData.Count()}");
                    throw new Exception(b.ToString());
                }
            }
        }

        private IEnumerable<SplitTemplate> SplitByColumnJournalHeader(
            UploadQuery uploadQuery,
            string splitColumnKey,
            IQueryResult headerData,
            IQueryResult lineData)
        {
            // A single header gives a single group. The whole header and line data go into one
            // template, titled with the header's split value and using a clone of the query.
            if (headerData.Count() == 1)
            {
                var copy = ObjectCopier.Clone(uploadQuery);
                var subId = (GetRecordCellValue(Enumerate(headerData).First(), splitColumnKey) ?? "").ToString();
                var splitTemplate = new SplitTemplate(copy, subId, new List<IQueryResult>() {  headerData, lineData});
                splitTemplate.UploadData = new List<IQueryResult>() { headerData, lineData};

                yield return splitTemplate;
            }
            else 
            {
                // Headers and lines are paired by position, as in the line variant, but each pair
                // is grouped by the header's value instead of the line's.
                if (headerData.Count() == lineData.Count())
                {
                    var groupPairs = Enumerate(headerData).Select((header, index) =>
                    {
                        return new { Index = index, HeaderRow = header };
                    }).Zip(Enumerate(lineData), (header, line) =>
                    {
                        return new GroupResult(header.Index, GetRecordCellValue(header.HeaderRow, splitColumnKey), header.HeaderRow, line);
                    });
                    foreach (var splitTemplate in this.CreateSubJournalTemplate(groupPairs, uploadQuery, lineData.Count()))
                    {
                        yield return splitTemplate;
                    }
                }
                else
                {
                    var b = new StringBuilder();
                    b.AppendLine("Number of Header and Lines records do not match");
                    b.AppendLine($"Header records: {headerData.Count()}");
                    b.AppendLine($"Line records: {lineData.Count()}");
                    throw new Exception(b.ToString());
                }
            }
        }

        /// <summary>
        /// The header result comes first and the line result second, matching the order of the two
        /// templates checked above.
        /// </summary>
        private static SplitTemplate CreateJournalSplitTemplate(IQueryResult groupHeaderData, IQueryResult groupLineData, UploadQuery groupMaster, IGrouping<string, GroupResult> groupItem)
        {
            var listI = new List<IQueryResult>() { groupHeaderData, groupLineData };
            return new SplitTemplate(groupMaster, groupItem.Key, listI);
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException when the column is missing from the
        /// row.
        /// </summary>
        private static object GetRecordCellValue(Dictionary<string, object> record, string columnKey)
        {
            return record[columnKey];
        }

        /// <summary>
        /// Wraps the group's row dictionaries in a QueryResult tied to the server query of the
        /// cloned template.
        /// </summary>
        private static IQueryResult CreateQueryResult(IServerQuery serverQuery, IEnumerable<Dictionary<string, object>> resultSet, UploadQuery template)
        {
            return new QueryResult(serverQuery, resultSet);
        }

        private IEnumerable<SplitTemplate> CreateSubJournalTemplate(
            IEnumerable<GroupResult> data,
            UploadQuery uploadQuery,
            int rows)
        {
            // The pairs are materialised once, so grouping and the count below don't read the
            // underlying results again.
            var pairs = data.ToList();
            // Keys are compared with the invariant culture, ignoring case, so "abc" and "ABC"
            // share a group. Each group's Key is the first value seen for it.
            var groups = pairs.GroupBy(pair => pair.GroupByValue, StringComparer.InvariantCultureIgnoreCase);
            foreach (var groupItem in groups)
            {
                // The return location is changed below on this clone, not on uploadQuery.
                var groupMaster = ObjectCopier.Clone(uploadQuery);
                var groupHeader = groupMaster.UploadTemplates[0];
                var groupLine = groupMaster.UploadTemplates[1];
                // These are the group's row positions, in ascending order, and SplitReturn uses
                // them as offsets into the return location.
                var headerQueryResultList = groupItem.Select((item) => item.Index).ToList();
                // Take(1) keeps only the group's first header row, while every line in the group
                // goes into the line result.
                var groupHeaderData = CreateQueryResult(groupHeader.Query, groupItem.Select(g => g.Header).Take(1), groupMaster);
                var groupLineData= CreateQueryResult(groupLine.Query, groupItem.Select(g => g.Line), groupMaster);
                var address = GetReturnAddress(uploadQuery);
                var contentCount = ((this.GetContentCount != null) ? this.GetContentCount(address) : 1);
                // Return splitting applies only when the return location holds exactly one item
                // per paired row.
                var isSplitReturn = contentCount == pairs.Count();
                if (GetSubContentAddress != null)
                {
                    if (isSplitReturn)
                    {
                        SplitReturn(headerQueryResultList, address, groupMaster);
                    }
                }

                yield return CreateJournalSplitTemplate(groupHeaderData, groupLineData, groupMaster, groupItem);
            }
        }

        private IEnumerable<SplitTemplate> CreateSubTemplates(
            UploadQuery uploadQuery,
            IQueryResult data,
            IEnumerable<GroupResult> pairs)
        {
            // Here the return location and its count are read once, before grouping, and compared
            // with the row count of the first data result.
            var returnAddress = GetReturnAddress(uploadQuery);
            var contentCount = (GetContentCount != null) ? GetContentCount(returnAddress) : 1;
            var isSplitReturn = contentCount == data.Count();
            var groups = pairs.GroupBy(pair => pair.GroupByValue, StringComparer.InvariantCultureIgnoreCase);
            foreach (var groupItem in groups)
            {
                var groupMaster = ObjectCopier.Clone(uploadQuery);
                var groupHeader = groupMaster.UploadTemplates[0];
                var headerQueryResultList = groupItem.Select((item) => item.Index).ToList();
                if (GetSubContentAddress != null)
                {
                    if (isSplitReturn)
                    {
                        SplitReturn(headerQueryResultList, returnAddress, groupMaster);
                    }
                }

                // Range fields are read from every template of the clone.
                var rangeFields = GetRangeFields(groupMaster);

                foreach (var rangeField in rangeFields)
                {
                    var val = (rangeField.Value ?? string.Empty).ToString();
                    var criterion = val.Split(new char[] { ',' });
                    // A criterion list with one item per row is narrowed to this group's rows.
                    // Example: "x,y,z" with group indices 0 and 2 becomes "x,z". Lists of any
                    // other length are left unchanged.
                    if (criterion.Length == data.Count())
                    {
                        rangeField.Value = string.Join(",", headerQueryResultList.Select(ind => criterion[ind]));
                    }
                }

                // Main-table groups yield a single result, built from each row's Data dictionary
                // and tied to the clone's first template's query.
                var groupHeaderData = CreateQueryResult(groupHeader.Query, groupItem.Select(row => row.Data), groupMaster);
                var listOne = new List<IQueryResult>() { groupHeaderData };

                yield return new SplitTemplate(groupMaster, groupItem.Key, listOne);
            }
        }

        /// <summary>
        /// Collapses the indices into runs of consecutive values and joins one sub-address per run
        /// with commas, after a leading "=". Example: indices 0,1,2,5,7,8 give the runs 0–2, 5–5
        /// and 7–8. Runs are found only between neighbouring entries, which relies on the indices
        /// being in ascending order.
        /// </summary>
        private void SplitReturn(List<int> indices, string returnAddress, UploadQuery groupMaster)
        {
            Pair current = null;
            var list = new List<Pair>();

            for (var i = 0; i < indices.Count; i++)
            {
                var index = indices[i];
                if (current == null)
                {
                    current = new Pair(index, index);
                    continue;
                }

                if (current.End + 1 == index)
                {
                    current.End = index;
                    continue;
                }

                list.Add(current);
                current = new Pair(index, index);
            }

            // This adds the run still open when the loop ends. It is null only when indices is
            // empty.
            if (current != null)
            {
                list.Add(current);
            }

            var returnParameter = "=" + string.Join(",", list.Select(item => GetSubContentAddress(returnAddress, item.Start, item.End)));
            SetReturnAddress(groupMaster, returnParameter);
        }

        /// <summary>
        /// An inclusive index range whose End grows while consecutive indices follow.
        /// </summary>
        private class Pair
        {
            public Pair(int start, int end)
            {
                Start = start;
                End = end;
            }

            public int Start;

            public int End;
        }

        /// <summary>
        /// Journal header and journal line queries both take the two-template journal path.
        /// </summary>
        private static bool IsJournal(UploadQuery uploadQuery)
        {
            return uploadQuery.QueryType == QueryType.JournalHeader || uploadQuery.QueryType == QueryType.JournalLine;
        }

        private static IEnumerable<FieldString> GetRangeFields(UploadQuery uploadQuery)
        {
            return uploadQuery.UploadTemplates.SelectMany((template) => template.Query.GetRangeFields());
        }

        /// <summary>
        /// A null ReturnFieldInsertLocation becomes string.Empty before it reaches the delegates.
        /// </summary>
        private static string GetReturnAddress(UploadQuery uploadQuery)
        {
            return uploadQuery.ReturnFieldInsertLocation ?? string.Empty;
        }

        private void SetReturnAddress(UploadQuery uploadQuery, string address)
        {
            uploadQuery.ReturnFieldInsertLocation = address;
        }
    }
}
