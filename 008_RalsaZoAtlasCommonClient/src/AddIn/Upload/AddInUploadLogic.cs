/*
 * Runs upload queries through a host. The steps are: resolve field types, have the host fill data
 * and logs from the upload templates, check that there is data, upload it, and optionally write a
 * returned value back into the host. Both public RunUploadQuery overloads hold the host's busy
 * scope for the whole run. Failures come back as a ResolveUploadResult holding one error log and
 * no data, not as exceptions. ResolveUploadQuery can also be called by itself, without uploading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.CommonClient.AddIn.BatchUpload;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.CommonClient.AddIn.Upload
{
    public class AddInUploadLogic
    {
        /// <summary>
        /// The host provides every external operation used here: the busy scope, template
        /// resolution, entity lookup, the connection check, uploading, and text insertion.
        /// </summary>
        public AddInUploadLogic(IAddInUploadLogicHost host)
        {
            Host = host;
        }

        private IAddInUploadLogicHost Host { get; }

        public ResolveUploadResult RunUploadQuery(UploadQuery uploadQuery, bool skipIfNoData)
        {
            using (Host.CreateAddInBusyScope())
            {
                try
                {
                    // Resolution runs on the object returned by ObjectCopier.Clone, and that
                    // resolved query is what gets uploaded.
                    var resolved = ResolveUploadQueryUsingClone(uploadQuery, skipIfNoData);

                    var query = resolved.UploadQuery;
                    var data = resolved.Data;

                    // Errors from resolution stop the run before anything is uploaded. The
                    // resolution logs and data are returned as they are.
                    if (resolved.HasErrors)
                    {
                        return new ResolveUploadResult(resolved.Logs, data, query);
                    }

                    // Uploads only when every result has rows and passes the placeholder check. An
                    // empty data list passes All and is uploaded.
                    if (data.All(queryResult => (queryResult.Count() > 0) && QueryResultHasData(queryResult as QueryResult)))
                    {
                        var uploadResult = InternalRunUploadQuery(query, data);
                        // Adds the resolution logs to the upload logs. This only has an effect
                        // when both sides have the same number of logs.
                        uploadResult.MergeLogsFrom(resolved);
                        return uploadResult;
                    }

                    if (skipIfNoData)
                    {
                        // When skipping is allowed, the resolved result is returned as it is. For
                        // example, when the host reports "No data to upload." and the results were
                        // cleared, the warning is kept and nothing is uploaded.
                        return resolved;
                    }

                    var log = new TransactionLog();
                    log.AddErrorMessage(-1, "No data to upload");
                    return new ResolveUploadResult(new[] { log }, data, query);
                }
                catch (Exception ex)
                {
                    var log = new TransactionLog();
                    log.AddErrorMessage(-1, ex.Message);
                    // The error result carries the caller's uploadQuery, not the resolved clone.
                    return new ResolveUploadResult(new[] { log }.ToList(), new List<IQueryResult>(), uploadQuery);
                }
            }
        }

        /// <summary>
        /// A result with exactly one row may be the placeholder row for "no data". If that row's
        /// first column is null or equals the marker string, hasDatafound is set to false. For
        /// every later column, a non-null value sets it back to true. For example, the marker
        /// followed by a non-null second column counts as data. A result with any other row count
        /// has data exactly when it has rows.
        /// </summary>
        private bool QueryResultHasData(QueryResult queryResult)
        {
            var hasDatafound = true;

            if (queryResult.Count() == 1)
            {
                // Positions the reader on the single row before values are read by column name.
                queryResult.InitReader();
                queryResult.Read();
                foreach (var columnName in queryResult.ColumnNames)
                {
                    var val = queryResult.GetValue(columnName);

                    //the atlas returns one record with NO DATA (Atlas) in the first column when there is no data
                    if (columnName.Equals(queryResult.ColumnNames.First()))
                    {
                        if ((val != null && val.Equals("No data(Atlas)")) || val == null)
                        {
                            hasDatafound = false;
                        }
                    }
                    else
                    {
                        hasDatafound = hasDatafound || (val != null);
                    }
                }
            }
            else
            {
                hasDatafound = queryResult.Count() > 0;
            }

            return hasDatafound;
        }

        /// <summary>
        /// Uploads data that the caller has already prepared. Resolution, the no-data checks and
        /// log merging are skipped.
        /// </summary>
        public ResolveUploadResult RunUploadQuery(UploadQuery uploadQuery, IList<IQueryResult> uploadData)
        {
            using (Host.CreateAddInBusyScope())
            {
                return InternalRunUploadQuery(uploadQuery, uploadData);
            }

        }

        private ResolveUploadResult InternalRunUploadQuery(UploadQuery uploadQuery, IList<IQueryResult> uploadData)
        {
            try
            {
                // The host returns the transaction logs for the upload, and those logs become the
                // result.
                var uploadResult = Host.UploadData(uploadQuery, uploadData.ToList());
                var result = new ResolveUploadResult(uploadResult, uploadData, uploadQuery);

                // Batch UploadResultField
                if (uploadQuery.HasReturnField)
                {
                    string returnedValue = result.GetReturnFieldValue();
                    // When the query asks for a return field, the value is read from the upload
                    // logs and written at the configured insert location.
                    Host.SetTextContent(uploadQuery.ReturnFieldInsertLocation, returnedValue);
                }

                return result;
            }
            catch (Exception ex)
            {
                var log = new TransactionLog();
                log.AddErrorMessage(-1, ex.Message);
                return new ResolveUploadResult(new[] { log }.ToList(), new List<IQueryResult>(), uploadQuery);
            }
        }

        private ResolveUploadResult ResolveUploadQueryUsingClone(UploadQuery uploadQuery, bool skipIfNoData)
        {
            var uploadQueryClone = ObjectCopier.Clone(uploadQuery);

            return ResolveUploadQuery(uploadQueryClone, skipIfNoData);
        }

        /// <summary>
        /// Resolves field types, then lets the host fill resolvedData and logs and return a
        /// message. A non-empty message is written into the first log, and an empty log is created
        /// first if there is none. Only the exact text "No data to upload.", with skipIfNoData set,
        /// becomes a warning and clears every result. Any other message becomes an error, which
        /// sets HasErrors.
        /// </summary>
        public ResolveUploadResult ResolveUploadQuery(UploadQuery uploadquery, bool skipIfNoData)
        {
            try
            {
                ResolveUploadQueryFieldTypes(uploadquery, Host.IsConnectionExists);
                var resolvedData = new List<IQueryResult>();
                var logs = new List<TransactionLog>();

                var resolve = Host.ResolveUploadTemplate(uploadquery, resolvedData, logs);
                if (!string.IsNullOrEmpty(resolve))
                {
                    if (!logs.Any())
                    {
                        logs.Add(new TransactionLog());
                    }
                    var log = logs[0] as TransactionLog;

                    if (skipIfNoData && resolve.Equals("No data to upload."))
                    {
                        log.AddWarningMessage(-1, resolve);

                        foreach (var result in resolvedData)
                        {
                            result.Clear();
                        }
                    }
                    else
                    {
                        log.AddErrorMessage(-1, resolve);
                    }
                }

                return new ResolveUploadResult(logs, resolvedData, uploadquery);
            }
            catch (Exception ex)
            {
                var log = new TransactionLog();
                log.AddErrorMessage(-1, ex.Message);
                return new ResolveUploadResult(new[] { log }.ToList(), new List<IQueryResult>(), uploadquery);
            }
        }

        /// <summary>
        /// Resolves types and labels for each template's query, using the host's entity lookup and
        /// the given connection check.
        /// </summary>
        private void ResolveUploadQueryFieldTypes(UploadQuery uploadQuery, Func<string, bool> isConnectionExists)
        {
            foreach (var template in uploadQuery.UploadTemplates)
            {
                ResolveQueryFromEntity.ResolveFieldTypeAndLabels(template.Query, Host.EntityByName, isConnectionExists);
            }
        }

    }
}
