/*
 * Turns an upload result into error and warning views and into text that can be copied to the
 * clipboard or saved to a file. Initialize calls GetErrorLog twice over the same logs, data and
 * templates: once reading error messages and once reading warning messages. GetErrorLog pairs each
 * transaction log with the data result and template at the same index. Messages whose row id
 * points into that data become rows of a per-template table, and all other messages go to a flat
 * list. CopyCommand and ExportCommand both write through WriteErrorStream, and Sample builds fixed
 * content without any upload.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.CommonClient.AddIn.Upload;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using System;
using System.Windows;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Uploads.Result;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Logs
{
    public class UploadErrorLogViewModel : ViewModelBase
    {
        public IAtlasController Atlas { get; set; }
        /// <summary>
        /// Atlas must be set here before either command runs, because both report failures through
        /// it. If any input is null, both logs end up as empty LogInfo objects with no Parent set.
        /// </summary>
        public void Initialize(IAtlasController atlas, UploadQuery uploadQuery, ResolveUploadResult result)
        {
            Atlas = atlas;

            if (uploadQuery != null && result != null && result.Logs != null && result.Data != null)
            {
                // The selector decides which dictionary of each log this pass reads, and the
                // returned LogInfo is tagged with the pass's message type.
                ErrorLogs = GetErrorLog(LogMessageType.Error, uploadQuery, result.Logs, result.Data, (log) => log.ErrorMessages);
                WarningLogs = GetErrorLog(LogMessageType.Warning, uploadQuery, result.Logs, result.Data, (log) => log.WarningMessages);

                ErrorLogs.Parent = this;
                WarningLogs.Parent = this;
            }

            // These fall back to empty logs only when still null, so a later call with null input
            // keeps whatever logs an earlier call set.
            ErrorLogs = ErrorLogs ?? new LogInfo();
            WarningLogs = WarningLogs ?? new LogInfo();
        }

        public LogInfo WarningLogs { get; set; }
        public LogInfo ErrorLogs { get; set; }

        /// <summary>
        /// Logs, data results and templates are matched purely by position j, and uploadQuery must
        /// not be null because its templates are read unguarded. For example, with 2 logs and 1
        /// template, log 1 gets no table, one mismatch message typed Error is added even in the
        /// warning pass, and all of log 1's messages go to the message list.
        /// </summary>
        public static LogInfo GetErrorLog(LogMessageType messageType, UploadQuery uploadQuery,
            IList<TransactionLog> transactionLogList,
            IList<IQueryResult> uploadDataList,
            Func<TransactionLog, Dictionary<int, List<string>>> extractMessages)
        {
            var result = new LogInfo();
            var messageList = new List<LogItemMessage>();
            var tableList = new List<DataTableDetails>();

            // For journal queries the table at index 0 is named as the journal header and every
            // later one as a journal line; other queries name every table after the query type.
            bool isJournal = IsJournal(uploadQuery);
            var templates = uploadQuery.UploadTemplates;
            for (int j = 0; j < transactionLogList.Count; j++)
            {
                var log = transactionLogList[j];

                IQueryResult queryResult = null;
                List<object[]> uploadData = null;
                IList<int> dataIndices = null;
                bool selectedColumns = false;

                // When there are fewer data results than logs, uploadData stays null, so every
                // message of that log falls through to the message list.
                if (uploadDataList != null && j < uploadDataList.Count)
                {
                    queryResult = uploadDataList[j];
                    // create a list of upload data so we can display the associated data
                    uploadData = queryResult.AsEnumerable().ToList();
                }

                DataTableDetails table = null;
                if (j < templates.Count)
                {
                    var template = templates[j];
                    // When this returns true, dataIndices chooses which raw columns to show so
                    // they match the template's columns; otherwise the whole raw row is used in
                    // its own order.
                    selectedColumns = DataTableHelper.GetUploadTemplateColumnDataIndices(template, queryResult, out dataIndices);

                    string tableName;

                    if (isJournal)
                    {
                        tableName = (j == 0) ? AtlasLabel.Instance.JournalHeader : AtlasLabel.Instance.JournalLine;
                    }
                    else
                    {
                        tableName = uploadQuery.QueryType.ToString();
                    }

                    table = BuildDataTable(template);
                    table.TableName = tableName;
                    table.MessageType = messageType;

                    tableList.Add(table);
                }
                else
                {
                    // This is added once for every log beyond the template count.
                    var message = string.Format("Number of transaction logs ({0}) does not match number of upload templates ({1})", transactionLogList.Count, templates.Count);
                    messageList.Add(new LogItemMessage(LogMessageType.Error, message, null));
                }

                foreach (var item in extractMessages(log))
                {
                    var rowId = item.Key;
                    var messages = item.Value;

                    // Row ids are zero-based indices into this log's data; an id that is negative
                    // or past the end is kept as a loose message rather than dropped.
                    if (table != null && uploadData != null && rowId >= 0 && rowId < uploadData.Count)
                    {
                        var uploadRow = uploadData[rowId];

                        IEnumerable<object> data;
                        if (!selectedColumns)
                        {
                            data = uploadRow;
                        }
                        else
                        {
                            data = dataIndices.Select(i => uploadRow[i]);
                        }

                        // This relies on DataTableDetails.NewRow producing a DataRowDetails so
                        // that Details can carry the row's messages.
                        var row = table.NewRow() as DataRowDetails;
                        row.Details = messages;
                        // The first value fills the Record column as a one-based number, so rowId
                        // 4 shows as 5, followed by the data values in column order.
                        row.ItemArray = new object[] { rowId + 1 }.Concat(data).ToArray();
                        table.Rows.Add(row);
                    }
                    else
                    {
                        var miscMessages = messages.Select(messageItem => new LogItemMessage(messageType, messageItem, null));
                        messageList.AddRange(miscMessages);
                    }
                }
            }

            result.Messages = messageList;
            // Tables whose HasData is false are left out, so a template with no matching rows adds
            // no table.
            result.Tables = tableList.Where(table => table.HasData).ToList();

            return result;
        }

        private static bool IsJournal(UploadQuery query)
        {
            return (query.QueryType == QueryType.JournalHeader) || (query.QueryType == QueryType.JournalLine);
        }

        private void WriteErrorStream(Stream stream)
        {
            // The writer is flushed rather than disposed, so the caller's stream stays open;
            // without the Flush, buffered text would never reach the stream.
            var stringWriter = new StreamWriter(stream);

            // Errors are always written before warnings.
            ErrorLogs.WriteStream(stringWriter);
            WarningLogs.WriteStream(stringWriter);

            stringWriter.Flush();
        }

        public RelayCommand CopyCommand
        {
            get
            {
                // Each read of the property builds a new command instance.
                return new RelayCommand(() =>
                {
                    try
                    {
                        using (var stream = new MemoryStream())
                        {
                            WriteErrorStream(stream);

                            // Writing leaves the position at the end, so without this rewind
                            // ReadToEnd would return an empty string.
                            stream.Position = 0;
                            using (var reader = new StreamReader(stream))
                            {
                                Clipboard.SetText(reader.ReadToEnd());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Failed to copy", e);
                    }
                });
            }
        }

        public RelayCommand ExportCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // A null result skips writing entirely.
                        var file = Atlas.View.ShowSaveDialog("", "Text log|*.txt");
                        if (file != null)
                        {
                            // The using block disposes the file stream only after WriteErrorStream
                            // has flushed into it.
                            using (var stream = file.Create())
                            {
                                WriteErrorStream(stream);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Atlas.ShowErrorMessage("Failed to export", e);
                    }
                });
            }
        }

        private static DataTableDetails BuildDataTable(UploadTemplate template)
        {
            DataTableDetails table = new DataTableDetails();

            // Record comes first so that it lines up with the one-based row number that
            // GetErrorLog puts ahead of the data values.
            table.Columns.Add(new DataColumn("Record"));
            DataTableHelper.AddUploadColumnsToDataTable(template, table);

            return table;
        }

        #region Sample Data

        /// <summary>
        /// Builds a view model with no Atlas and no Parent on either log, so its commands cannot
        /// report failures. Each log holds loose messages, some passing 2 as a third argument, and
        /// two five-row tables.
        /// </summary>
        public static UploadErrorLogViewModel Sample
        {
            get
            {
                try
                {
                    var text = "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod\r\n" +
                               "tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam,\r\n" +
                               "quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo\r\n" +
                               "consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse\r\n" +
                               "cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non\r\n" +
                               "proident, sunt in culpa qui officia deserunt mollit anim id est laborum.\r\n";

                    var attribute = new UploadErrorLogViewModel();
                    LogInfo warningLog = new LogInfo()
                    {
                        Messages = new List<LogItemMessage>(),
                        Tables = new List<DataTableDetails>()
                    };
                    LogInfo errorLog = new LogInfo()
                    {
                        Messages = new List<LogItemMessage>(),
                        Tables = new List<DataTableDetails>()
                    };

                    errorLog.Messages.Add(new LogItemMessage(LogMessageType.Error, "Error 1: " + text, null));
                    errorLog.Messages.Add(new LogItemMessage(LogMessageType.Error, "Error 2: " + text, 2));
                    warningLog.Messages.Add(new LogItemMessage(LogMessageType.Warning, "Warning 1: " + text, null));
                    warningLog.Messages.Add(new LogItemMessage(LogMessageType.Warning, "Warning 2: " + text, null));
                    warningLog.Messages.Add(new LogItemMessage(LogMessageType.Warning, "Warning 3: " + text, 2));

                    Func<string, LogMessageType, DataTableDetails> createSample = (title, type) =>
                        {
                            var table = new DataTableDetails();
                            table.TableName = title;
                            table.MessageType = type;
                            table.Columns.Add(new DataColumn("Record"));
                            table.Columns.Add(new DataColumn("Item"));
                            table.Columns.Add(new DataColumn("Value"));

                            for (var i=0; i < 5; ++i)
                            {
                                var row = table.NewRow() as DataRowDetails;
                                // This check fails fast if NewRow ever stops producing the row
                                // type that carries Details.
                                if (row == null)
                                {
                                    throw new Exception("Row should be DataRowDetails");
                                }

                                // The values fill Record, Item and Value in order, so row i shows
                                // i+1, "Item i" and i*2, for example 3, "Item 2" and 4.
                                row.ItemArray = new object[]{
                                    (i+1),
                                    "Item " + i,
                                    i*2
                                };

                                row.Details = new List<string>(new string[]{
                                    "Message"
                                });

                                table.Rows.Add(row);
                            }

                            return table;
                        };

                    warningLog.Tables.Add(createSample("Table 1", LogMessageType.Warning));
                    warningLog.Tables.Add(createSample("Table 2", LogMessageType.Warning));
                    errorLog.Tables.Add(createSample("Table 1", LogMessageType.Error));
                    errorLog.Tables.Add(createSample("Table 2", LogMessageType.Error));

                    attribute.WarningLogs = warningLog;
                    attribute.ErrorLogs = errorLog;

                    return attribute;
                }
                catch(Exception e)
                {
                    // The rethrow carries the full text of the original exception as its message.
                    throw new Exception(e.ToString());
                }

            }
        }
        #endregion
    }
}
