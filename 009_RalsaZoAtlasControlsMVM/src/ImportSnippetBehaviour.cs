/*
 * Imports a shared snippet into the current workbook. It clones the snippet and, if a verifier is
 * set, checks that its data sources can be reached. It then renames each report, upload and batch
 * task so no name clashes with existing content or with items renamed earlier in the same import.
 * References between the imported items are rewritten to the new names, and the list is handed to
 * the import callback. The host supplies the name lookups and the callback through the
 * constructor, so this class holds no document state of its own.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.DocumentQueryManager;
using RalsaZo.Atlas.Controls.MVM.Properties;
using RalsaZo.Atlas.Controls.MVM.VerifyConnection;
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Client.Shared;
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.CommonClient.AddIn.Common;
using RalsaZo.Atlas.CommonClient.AddIn.Upload;
using Telerik.Windows.Controls;

namespace RalsaZo.Atlas.Controls.MVM
{
    public class ImportSnippetBehaviour
    {
        /// <summary>
        /// Host delegates: GetContentNameExists checks report names, while upload and batch titles
        /// are taken from these list getters each time renaming runs.
        /// </summary>
        private Func<string, bool> GetContentNameExists { get; set;}
        private Action<IList<IQuery>> ImportQueriesCallback { get; set; }
        private Func<List<UploadQuery>> GetUploadQueries { get; set; }
        private Func<List<BatchTask>> GetBatchTasks { get; set; }
        public ImportSnippetBehaviour(Func<string, bool> getContentNameExists, Func<List<UploadQuery>> getUploadQueries, Func<List<BatchTask>> getBatchTasks, Action<IList<IQuery>> importQueriesCallback)
        {
            GetBatchTasks = getBatchTasks;
            GetContentNameExists = getContentNameExists;
            ImportQueriesCallback = importQueriesCallback;
            GetUploadQueries = getUploadQueries;
        }

        /// <summary>
        /// Optional. When it is null, Import renames and imports immediately instead of waiting for
        /// the connection check.
        /// </summary>
        public VerifyConnectionViewModel VerifyConnection {get; set;}

        /// <summary>
        /// Imports the snippet and return the resulting imported snippet.
        /// The reason the return value is needed is
        /// <see cref="VerifyConnectionViewModel.VerifyConnections"/> is an asynchronous action, so returning adjusted snippet won't work.
        /// Conversly, just calling <code>VerifyConnections</code> is not adequate since the called back methods won't be ready yet.
        /// </summary>
        /// <returns>Adjusted snippet</returns>
        public AtlasSnippet Import(IAtlasController atlas, AtlasSnippet snippet)
        {
            // Make copy since otherwise VerifyConnections will force change on the loaded snippet
            snippet = ObjectCopier.Clone(snippet);
            // This list belongs to the clone, so renames made later, even after Import has
            // returned, apply to the returned snippet and not to the caller's original.
            List<IQuery> queries = snippet.Queries;
            if (VerifyConnection != null)
            {
                // The rename and callback run only when the verifier reports valid connections; an
                // invalid result does nothing in this handler, and the fix dialog is shown through
                // the separate need-to-fix handler.
                var connectionSourceNames = new VerifyConnectionParameter(queries).OnConnectionsVerified(isValid =>
                    {
                        if (isValid)
                        {
                            this.ValidateUniqueNames(queries);
                            ImportQueriesCallback(queries);
                        }
                    })
                    .OnNeedToFixConnection(verify =>
                    {
                        atlas.ShowVerifyConnectionDialog(verify, AtlasLabel.Instance.FixDataSource,
                            AtlasLabel.Instance.OneOrMoreInvalidDataSources);
                    });
                this.VerifyConnection.VerifyConnections(connectionSourceNames);
            }
            else
            {
                this.ValidateUniqueNames(queries);
                ImportQueriesCallback(queries);
            }

            return snippet;
        }

        /// <summary>
        /// Names are resolved per kind: reports against the host's check, and uploads and batch
        /// tasks against titles captured at the start of this call. processedNames is shared by all
        /// three resolvers, so a name given to any earlier item in this import is blocked for every
        /// later item of any kind. For example, if the workbook has an upload titled Load and the
        /// snippet holds two uploads titled Load, each gets a distinct free name.
        /// </summary>
        private void ValidateUniqueNames(List<IQuery> queries)
        {
            List<string> uploadTitles = GetUploadQueries().Select(upload => upload.Title).ToList();
            List<string> batchTitles = GetBatchTasks().Select( b => b.Title).ToList();
            List<string> processedNames = new List<string>();

            UniqueNameResolver query = new UniqueNameResolver { ContentNameExists = (name)=> GetContentNameExists(name) || processedNames.Contains(name)};
            UniqueNameResolver upload = new UniqueNameResolver { ContentNameExists = (name) => uploadTitles.Contains(name)||processedNames.Contains(name)};
            UniqueNameResolver batch = new UniqueNameResolver { ContentNameExists = (name) => batchTitles.Contains(name)||processedNames.Contains(name)};

            foreach (IQuery q in queries)
            {
                string originalName;
                string uniqueName;
                if (q is ClientQuery)
                {
                    ClientQuery clientQuery = (ClientQuery)q;
                    originalName = clientQuery.ContentControlTitle; 
                    // Reports are renamed through QueryHelper, which also updates the report's
                    // reference, while uploads and batch tasks just have their Title assigned.
                    uniqueName = query.GetUniqueContentName(originalName, true);
                    QueryHelper.RenameAndUpdateReference(clientQuery, uniqueName);
                    processedNames.Add(uniqueName);
                }
                else if (q is UploadQuery)
                {
                    UploadQuery uploadQuery = (UploadQuery)q;
                    originalName = uploadQuery.Title;
                    uniqueName = upload.GetUniqueContentName(originalName, false);
                    uploadQuery.Title = uniqueName;
                    processedNames.Add(uniqueName);
                }
                else if (q is BatchTask)
                {
                    BatchTask batchTask = (BatchTask)q;
                    originalName = batchTask.Title;
                    uniqueName = batch.GetUniqueContentName(originalName, false);
                    batchTask.Title = uniqueName;
                    processedNames.Add(uniqueName);
                }
                else
                {
                    // Any other item type stops the import with an exception. Items already
                    // renamed keep their new names, and the callback is not called.
                    throw new NotSupportedException("Unsupported queryVm in snippet: " + q);
                }

                // go across queries and update references
                IQuery[] otherqueries = queries.Where(q2 => q2 != q).ToArray();
                this.UpdateReferences(originalName ?? string.Empty, uniqueName, otherqueries);
            }
        }

        private void UpdateReferences(string oldTitle, string newTitle, IQuery[] queries)
        {
            // Skips the rewrite when nothing clashed and the name is unchanged. The comparison is
            // ordinal and case-sensitive, so a change in letter case alone still triggers a
            // rewrite.
            if (!oldTitle.Equals(newTitle))
            {
                ReferenceOperations.UpdateReferencesInQueries(oldTitle, newTitle, queries, null, null, null);
            }
        }
    }
}
