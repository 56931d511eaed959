/*
 * Holds one log entry's messages and detail tables and writes them out as plain text.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using RalsaZo.Atlas.Controls.MVM.Uploads.Result;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Logs
{
    public class LogInfo
    {
        public UploadErrorLogViewModel Parent { get; set; }
        public List<LogItemMessage> Messages { get; set; } = new List<LogItemMessage>();
        public List<DataTableDetails> Tables { get; set; } = new List<DataTableDetails>();

        /// <summary>
        /// True when any message exists or any table has at least one row; empty tables alone do
        /// not count.
        /// </summary>
        public bool HasMessages => Messages.Count > 0 || Tables.Exists(t => t.Rows.Count > 0);

        /// <summary>
        /// Writes each message on its own line using its string form. Then, for every row, it
        /// writes the row's values joined by tabs, followed by the row's detail lines when the row
        /// is a DataRowDetails.
        /// </summary>
        public void WriteStream(StreamWriter writer)
        {
            if (Messages != null)
                foreach (var msg in Messages)
                    writer.WriteLine(msg);

            if (Tables != null)
                foreach (var table in Tables)
                    foreach (DataRow dataRow in table.AsEnumerable())
                        if(dataRow != null)
                        {
                            var dataRowDetails = dataRow as DataRowDetails;
                            writer.WriteLine(string.Join("\t", dataRow.ItemArray));
                            if(dataRowDetails != null && dataRowDetails.Details != null)
                                writer.WriteLine(string.Join(System.Environment.NewLine, dataRowDetails.Details));
                        }
        }
    }
}
