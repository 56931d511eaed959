/*
 * Turns a resolved upload into preview tables, or into a single error message when resolving
 * failed. The constructor walks the resolved result sets in step with the query's templates. For
 * each template it builds a DataTable with that template's upload columns and copies every result
 * row into it, rebuilding the row from helper-supplied column positions when the helper reports
 * missing fields. The static sample properties build instances with placeholder tables or messages
 * and no query behind them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.CommonClient.AddIn.BatchUpload;
using RalsaZo.Atlas.CommonClient.AddIn.Upload;
using RalsaZo.Atlas.Controls.MVM.Common;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Preview
{
    public class UploadPreviewViewModel : ViewModelBase
    {
        /// <summary>
        /// Readonly, so TemplateData always returns this same list. The sample properties rely on
        /// that, because their collection initializers call Add on it.
        /// </summary>
        private readonly List<DataTable> _templateData = new List<DataTable>();

        /// <summary>
        /// With a null query or result nothing is set, so the instance stays empty. The sample
        /// properties build on that empty instance and then fill it themselves.
        /// </summary>
        public UploadPreviewViewModel(UploadQuery uploadQuery,ResolveUploadResult result)
        {
            if (uploadQuery != null && result != null)
            {
                IsJournal = IsJournalUpload(uploadQuery);
                UploadTitle = uploadQuery.Title;
                // On errors no tables are built and only ErrorMessage is filled, which is what
                // makes HasErrors true.
                if (!result.HasErrors)
                {
                    var data = result.Data;
                    // Result sets are matched to templates by position, so UploadTemplates must
                    // hold at least data.Count entries. Otherwise the indexer at the next line
                    // throws.
                    for (int templateIndex = 0; templateIndex < data.Count; templateIndex++)
                    {
                        UploadTemplate template = uploadQuery.UploadTemplates[templateIndex];
                        // Each result set must be a QueryResult, or the cast throws
                        // InvalidCastException.
                        QueryResult queryResult = (QueryResult)data[templateIndex];
                        var excelDataTable = new DataTable();
                        DataTableHelper.AddUploadColumnsToDataTable(template, excelDataTable);
                        IList<int> indexList;
                        // When this returns true, each row is rebuilt from the positions written
                        // to indexList, in that order, so the values line up with the columns
                        // added above. When it returns false, rows are copied unchanged.
                        var hasMissingFields = DataTableHelper.GetUploadTemplateColumnDataIndices(template, queryResult, out indexList);
                        foreach (var uploadRow in queryResult.AsEnumerable())
                        {
                            // A row copied unchanged must not hold more values than the table has
                            // columns, since ItemArray throws in that case.
                            var rowData = !hasMissingFields
                                ? uploadRow
                                : indexList.Select(index => uploadRow[index]).ToArray();
                            var excelRow = excelDataTable.NewRow();
                            excelRow.ItemArray = rowData;
                            excelDataTable.Rows.Add(excelRow);
                        }
                        TemplateData.Add(excelDataTable);
                    }
                }
                else
                {
                    ErrorMessage = TransactionLogHelper.GetErrorMessage(result.Logs);
                }
            }
        }

        /// <summary>
        /// Header and lines query types both count as a journal. BuildQuery gives a journal query
        /// the header type, and a null query counts as not a journal.
        /// </summary>
        static bool IsJournalUpload(UploadQuery uploadQuery)
        {
            return uploadQuery != null && (uploadQuery.QueryType == QueryType.JournalHeader || 
                                           uploadQuery.QueryType == QueryType.JournalLine);
        }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Derived from ErrorMessage and raises no change notification, so ErrorMessage has to be
        /// set before the view binds.
        /// </summary>
        public bool HasErrors { get { return !string.IsNullOrEmpty(ErrorMessage); } }

        public string UploadTitle { get; set; }

        public bool IsJournal { get; set; }

        public List<DataTable> TemplateData { get { return _templateData; } }
        /// <summary>
        /// Sample with one ten-row, three-column table and no error.
        /// </summary>
        public static UploadPreviewViewModel SampleMainTable
        {
            get
            {
                try
                {
                return new UploadPreviewViewModel(null, null)
                {
                    UploadTitle = "Upload title",
                    TemplateData = { GenerateSampleDataTable() },
                };
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        static DataTable GenerateSampleDataTable()
        {
            var table = new DataTable();
            table.Columns.Add(new DataColumn("Column 1"));
            table.Columns.Add(new DataColumn("Column 2"));
            table.Columns.Add(new DataColumn("Column 3"));
            // Ten rows in which every cell of a row holds the same text; row 3, for example, gives
            // "Cell3" in all three columns.
            for (int rowCount = 0; rowCount < 10; rowCount++)
            {
                var tableRow = table.NewRow();
                tableRow.ItemArray = new object[] {"Cell" + rowCount, "Cell" + rowCount, "Cell" + rowCount};
                table.Rows.Add(tableRow);
            }
            return table;
        }

        /// <summary>
        /// Journal sample: IsJournal is true and there are two tables, one per template.
        /// </summary>
        public static UploadPreviewViewModel SampleJournal
        {
            get
            {
                try
                {
                    return new UploadPreviewViewModel(null, null)
                    {
                        UploadTitle = "Upload title",
                        IsJournal = true,
                        TemplateData = { GenerateSampleDataTable(), GenerateSampleDataTable() },
                    };
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }
        /// <summary>
        /// Error sample with no tables; the two messages are separated by a newline.
        /// </summary>
        public static UploadPreviewViewModel SampleError
        {
            get
            {
                try
                {
                    return new UploadPreviewViewModel(null, null)
                    {
                        UploadTitle = "Upload title",
                        ErrorMessage = "Error message 1\nError message 2"
                    };
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }
    }
}
