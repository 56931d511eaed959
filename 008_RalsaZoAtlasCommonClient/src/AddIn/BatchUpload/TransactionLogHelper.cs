/*
 * Extension methods that summarise a list of upload transaction logs: summed record counts, the
 * first header query result, joined error text, and a return value read from that result. Each one
 * wraps its work in a try block that logs any exception to the upload engine event source. It then
 * returns whatever it had built so far, so callers get zero totals, null or empty text instead of
 * an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;


namespace RalsaZo.Atlas.CommonClient.AddIn.BatchUpload
{
    public static class TransactionLogHelper
    {
        public static TransactionLog GetTransactionRecordCount(this IList<TransactionLog> uploadTransactions)
        {
            TransactionLog retVal = new TransactionLog
            {
                InsertedRecords = 0,
                UpdatedRecords = 0,
                DeletedRecords = 0
            };

            try
            {
                // Totals are summed field by field. For example, logs with 3, 1, 0 and 2, 0, 4
                // inserted, updated and deleted records give 5, 1, 4. A null list throws here and
                // comes back as all zeros.
                foreach (TransactionLog trnRec in uploadTransactions)
                {
                    retVal.InsertedRecords += trnRec.InsertedRecords;
                    retVal.UpdatedRecords += trnRec.UpdatedRecords;
                    retVal.DeletedRecords += trnRec.DeletedRecords;
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Exception(MethodBase.GetCurrentMethod().Name, ex, AtlasEventLog.EventSource.UploadEngine);
            }

            return retVal;
        }

        public static IQueryResult GetTransactionQueryResult(this IList<TransactionLog> uploadTransactions)
        {
            IQueryResult retVal = null;

            try
            {
                //return the first query result not a null
                foreach (var trnRec in uploadTransactions)
                { 
                    if (trnRec.HeaderQueryResult != null)
                    {
                        retVal = trnRec.HeaderQueryResult;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Exception(MethodBase.GetCurrentMethod().Name, ex, AtlasEventLog.EventSource.UploadEngine);
            }
            return retVal;
        }

        public static string GetErrorMessage(this IList<TransactionLog> uploadLog)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                foreach (TransactionLog trnRec in uploadLog)
                {
                    // Messages from every key of every log are appended in enumeration order, each
                    // on its own line ending with a newline.
                    if (trnRec.ErrorMessages.Count > 0)
                    {
                        foreach (KeyValuePair<int, List<string>> errs in trnRec.ErrorMessages)
                        {
                            foreach (string errMsg in errs.Value)
                            {
                                sb.AppendLine(errMsg);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Exception(MethodBase.GetCurrentMethod().Name, ex, AtlasEventLog.EventSource.UploadEngine);
            }
            return sb.ToString();
        }

        public static string GetReturnFieldValue(this IList<TransactionLog> uploadLog, UploadQuery uploadQuery)
        {
            string retVal = string.Empty;
            try
            {
                IQueryResult igrQueryResult = uploadLog.GetTransactionQueryResult();

                if (igrQueryResult != null && uploadQuery != null)
                {
                    string returnColumn = string.Empty;
                    // The column name comes from the ReturnValue attribute of the first template's
                    // query. An empty template list makes First throw, which lands in the catch
                    // and gives an empty result.
                    uploadQuery.UploadTemplates.First().Query.Attributes.TryGetValue(AtlasQueryAttributeName.ReturnValue, out returnColumn);

                    if (!string.IsNullOrEmpty(returnColumn))
                    {
                        // The reader is initialised and moved to the first row before the count
                        // check. The value returned is therefore that row's column, formatted with
                        // the current thread's culture.
                        igrQueryResult.InitReader();
                        igrQueryResult.Read();
                        if (igrQueryResult.Count() > 0)
                        {
                            retVal = igrQueryResult.GetStringValue(returnColumn, Thread.CurrentThread.CurrentCulture);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Exception(MethodBase.GetCurrentMethod().Name, ex, AtlasEventLog.EventSource.UploadEngine);
            }

            return retVal;
        }
    }
}
