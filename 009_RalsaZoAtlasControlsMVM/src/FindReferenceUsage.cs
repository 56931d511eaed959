/*
 * Finds every saved report query, upload and batch task whose references point at a given named
 * control. FindUsages walks the three collections from the document query manager in that order
 * and yields each match lazily, so nothing is read until the caller enumerates. A report matches
 * when any of its server queries has a range field whose reference matches. An upload matches on
 * its templates' queries or on any column's upload value, and a batch task matches through the
 * upload queries of its upload statements. Every comparison goes through one case-insensitive
 * pattern built from the control name.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.Common.PCL.Query;
using System.Text.RegularExpressions;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.DocumentQueryManager;

namespace RalsaZo.Atlas.Controls.MVM
{

    public class FindReferenceUsage
    {
        /// <summary>
        /// Because this is an iterator, the manager's getters run only on first enumeration, and
        /// each item is yielded at most once even when it references the name several times.
        /// </summary>
        public static IEnumerable<IQuery> FindUsages(IDocumentQueryManager docManager, string controlName)
        {
            List<ClientQuery> controls = docManager.GetSavedQueries();
            FindReferenceUsage referenceOperations = new FindReferenceUsage();
            foreach( ClientQuery query in controls)
            {
                if (referenceOperations.FindInClientQuery(controlName, query))
                    yield return query;
            }


            List<UploadQuery> uploads = docManager.GetUploadQueries();
            foreach (UploadQuery upload in uploads)
            {
                if (referenceOperations.FindInUploadQuery(upload, controlName))
                    yield return upload;
            }

            List<BatchTask> batchTasks = docManager.GetBatchTasks();
            foreach (BatchTask batchTask in batchTasks)
            {
                // Check upload statements in the batch
                var uploadStatements = batchTask.GetAllStatements().OfType<UploadStatement>();
                // The flag lets the loop stop at the first matching upload statement, so each
                // batch task is yielded once.
                bool found = false;
                foreach (var uploadStatement in uploadStatements)
                {
                    if (referenceOperations.FindInUploadQuery(uploadStatement.UploadQuery, controlName))
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                    yield return batchTask;
            }
        }

        private bool FindInClientQuery(string controlName, ClientQuery query)
        {
            return query.GetServerQueries().Any(serverQuery => FindInServerQuery(serverQuery, controlName));
        }

        private bool FindInServerQuery(IServerQuery server, string controlName)
        {
            // Only fields that report a reference are checked, and a null reference becomes an
            // empty string, which cannot match because the pattern requires a leading equals sign.
            IEnumerable<string> refersToCollection = server.GetRangeFields().Where(filter => filter.HasRefersTo())
                    .Select(filter => filter.GetRefersTo() ?? string.Empty);
            return IsUsingControlName(controlName, refersToCollection);
        }


        private static bool IsUsingControlName(string controlName, IEnumerable<string> names)
        {
            Regex match = MatchReferenceRegex(controlName);
            foreach( string name in names)
            {
                Match matchName = match.Match(name);
                if (matchName.Success)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The template's own query filters are checked before its columns, and the method returns
        /// on the first hit.
        /// </summary>
        private bool FindInUploadQuery(UploadQuery upload, string oldName)
        {
            FindReferenceUsage referenceOperations = new FindReferenceUsage();
            Regex match = MatchReferenceRegex(oldName);
            foreach ( var uploadTemplate in upload.UploadTemplates)
            {
                if (referenceOperations.FindInServerQuery(uploadTemplate.Query, oldName))
                    return true;
                foreach (var column in uploadTemplate.Columns)
                {
                    var refers = column.UploadValue ?? string.Empty;
                    Match matchName = match.Match(refers);
                    if (matchName.Success)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any equals signs are stripped from the name before it goes into the pattern. For the
        /// name Sales, the values =Sales and =sales.Amount match, while =SalesTotal and Sales do
        /// not. The name is inserted as is, so any regex characters in it keep their pattern
        /// meaning. A null name is treated as empty.
        /// </summary>
        private static Regex MatchReferenceRegex(string name)
        {
            var replaceString = (name??string.Empty).Replace("=", string.Empty);
            return new Regex(string.Format(@"^=(?<name>{0})(?<column>\..+)?$", replaceString), RegexOptions.IgnoreCase);
        }
    }
}
