/*
 * Describes one piece of a split upload: the upload query it uses, the group value it covers, its
 * data results, and a title that puts the group value in parentheses before the upload query's
 * title.
 */
namespace RalsaZo.Atlas.CommonClient.AddIn.Upload.UploadSplitter
{
    using System.Collections.Generic;
    using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
    using RalsaZo.Atlas.Common.PCL.Query;

    public class SplitTemplate
    {
        public UploadQuery UploadQuery { get; }

        public string Title { get; set; }

        public string SplitByValue { get; }

        public List<IQueryResult> UploadData { get; set; }

        public SplitTemplate(UploadQuery uploadQuery, string splitByValue, List<IQueryResult> uploadData)
        {
            UploadQuery = uploadQuery;
            SplitByValue = splitByValue;
            UploadData = uploadData;
            // Example: split value "North" with upload title "Sales" gives the title "(North)
            // Sales".
            Title = GetSplitUploadTitle(UploadQuery.Title, SplitByValue) ?? string.Empty;
        }

        private static string GetSplitUploadTitle(string uploadTitle, string splitByValue)
        {
            return "(" + splitByValue + ") " + uploadTitle;
        }
    }
}
