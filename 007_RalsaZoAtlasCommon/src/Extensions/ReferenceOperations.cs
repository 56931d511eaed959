/*
 * Renames references to a named item, written as "=name" or "=name.column", inside stored queries,
 * and tests whether such references exist. UpdateReferencesInQueries sorts each query into client
 * query, upload query or batch task. Client queries are searched through their union query's
 * server queries, upload queries through their templates' server queries and column values, and
 * batch tasks through a visitor that passes each upload statement to the upload logic. Each step
 * returns whether anything changed, which decides whether the caller's save callback runs.
 * Renaming and the ContainsContentId checks all build their pattern with MatchReferenceRegex and
 * rewrite matches with RenameRefMatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.Batch.Visitors;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Common.Extensions
{

    public class ReferenceOperations
    {

        /// <summary>
        /// Returns true if any server query of the union query had a reference changed; a query
        /// with no union query is left unchanged and returns false.
        /// </summary>
        public static bool UpdateReferencesInClientQuery(string oldName, string newName, ClientQuery query)
        {

            bool isUpdated = false;

            var unionQuery = query.UnionQuery;
            if (unionQuery != null)
            {
                IEnumerable<IServerQuery> serverQueries = unionQuery.GetServerQueries();
                foreach (IServerQuery serverQuery in serverQueries)
                {
                    if (UpdateServerQueryReferences(serverQuery, oldName, newName))
                    {
                        isUpdated = true;
                    }
                }
            }

            return isUpdated;
        }

        /// <summary>
        /// Checks Connection, Label and Language each against the reference pattern and renames
        /// every one that matches; Connection is renamed before the list is built, so the list
        /// matches against the already renamed text.
        /// </summary>
        private static bool ReplaceLabelQueryConnection(LabelPresentation label, string oldName, string newName)
        {
            bool isUpdated = false;
            Regex serverRegex = MatchReferenceRegex(oldName);

            Match match = serverRegex.Match(label.Connection);
            if (match.Success)
            {
                label.Connection = RenameRefMatch(newName, match);
            }

            var matches = new []
            {
                new {match = serverRegex.Match(label.Connection), replaceAction = (Action<string>)((value) => { label.Connection = value;})},
                new {match = serverRegex.Match(label.Label), replaceAction = (Action<string>)((value) => { label.Label = value;})},
                new {match = serverRegex.Match(label.Language), replaceAction = (Action<string>)((value) => { label.Language = value;})},
            };

            var successMatches = matches.Where(candidate => candidate.match.Success);
            foreach (var sucessMatch in successMatches)
            {
                sucessMatch.replaceAction(RenameRefMatch(newName, sucessMatch.match));
                isUpdated = true;
            }

            return isUpdated;
        }

        private static bool UpdateServerQueryReferences(IServerQuery server, string oldName, string newName)
        {
            Regex serverRegex = MatchReferenceRegex(oldName);

            bool isUpdated = false;
            foreach (DataSource dataSource in server.DataSourcesList)
            {
                if (!string.IsNullOrEmpty(dataSource.RefersTo))
                {
                    // RefersTo may be stored without the leading '=' that the pattern needs, so
                    // one is added for matching; for example "Item" becomes "=Item", is renamed to
                    // "=Stock", and the Replace below strips every '=' so "Stock" is stored.
                    string filter = dataSource.RefersTo.StartsWith("=") ? dataSource.RefersTo : "=" + dataSource.RefersTo;
                    Match match = serverRegex.Match(filter);

                    if (match.Success)
                    {
                        isUpdated = true;
                        dataSource.RefersTo = RenameRefMatch(newName, match)
                            .Replace("=", "");
                    }
                }
            }

            foreach (var field in server.GetRangeFields())
            {
                if (field.HasRefersTo())
                {
                    // A null RefersTo is matched as empty text, which never matches because the
                    // pattern needs at least a leading '='.
                    Match match = serverRegex.Match(field.GetRefersTo() ?? string.Empty);
                    if (match.Success)
                    {
                        string refersTo = RenameRefMatch(newName, match);
                        field.SetRefersTo(refersTo);
                        isUpdated = true;
                    }
                }
            }



            return isUpdated;
        }

        /// <summary>
        /// Renames references in each template's query and in each column's upload value; every
        /// template and column is visited even after a change has been found.
        /// </summary>
        private static bool UpdateUploadQueryReferences(UploadQuery upload, string oldName, string newName)
        {
            Regex regex = MatchReferenceRegex(oldName);

            var isUpdated = false;
            foreach (var template in upload.UploadTemplates)
            {
                if (UpdateServerQueryReferences(template.Query, oldName, newName))
                {
                    isUpdated = true;
                }

                foreach (var column in template.Columns)
                {
                    // Only rename if the regex find the name
                    var uploadValue = column.UploadValue ?? string.Empty;
                    var match = regex.Match(uploadValue);

                    if (match.Success)
                    {
                        var renamed = RenameRefMatch(newName, match);
                        column.UploadValue = renamed;
                        isUpdated = true;
                    }
                }
            }

            return isUpdated;
        }

        /// <summary>
        /// Checks if the uploadQuery contains the content Id
        /// </summary>
        public static bool ContainsContentId(UploadQuery uploadQuery, string contentId)
        {
            // Uses the same anchored, case-insensitive pattern as renaming.
            return ContainsContentId(contentId, uploadQuery.UploadTemplates.SelectMany(templates => templates.Columns)
                .Select(template => template.UploadValue ?? string.Empty));
        }

        /// <summary>
        /// Tests if a ClientQuery has contentId embedded within its query filters.
        /// </summary>
        public static bool ContainsContentId(ClientQuery clientQuery, string contentId)
        {
            // Without a union query there are no server queries to search.
            if(clientQuery.UnionQuery == null)
                return false;

            // Flattens the range fields of all server queries, keeps only those that have a
            // RefersTo value, and searches their text.
            var filterList = clientQuery.GetServerQueries()
                .SelectMany(serverQuery => serverQuery.GetRangeFields(), (serverQuery, filter) => new { serverQuery = serverQuery, filter = filter })
                .Where(a => a.filter.HasRefersTo())
                .Select(a => a.filter.GetRefersTo() ?? string.Empty);

            return ContainsContentId(contentId, filterList);
        }

        private static bool ContainsContentId(string contentId, IEnumerable<string> items)
        {
            Regex filterMatch = MatchReferenceRegex(contentId);
            // Any stops at the first value that is a reference to contentId.
            return items.Any(item => filterMatch.IsMatch(item));
        }

        //Renames a match expression. e.g. "=Item.defaultWarehouseId" becomes "=<newName>.defaultWarehouseId"
        private static string RenameRefMatch(string newName, Match match)
        {
            // The doubled braces leave "${column}" in the replacement, so for newName "Stock" a
            // match on "=Item.defaultWarehouseId" gives "=Stock.defaultWarehouseId", and a match
            // on "=Item" with no column gives "=Stock".
            return match.Result(string.Format(@"={0}${{column}}", newName));
        }

        private static Regex MatchReferenceRegex(string name)
        {
            var escapedName = (name ?? string.Empty).Replace("=", string.Empty);
            // Anchored at both ends and case-insensitive: with name "Item", "=item" and
            // "=Item.Qty" match, while "=Items" and "x=Item" do not. Any '=' in the name is
            // removed first, so "Item" and "=Item" give the same pattern.
            return new Regex(@"^=(?<name>" + escapedName + @")(?<column>\..+)?$", RegexOptions.IgnoreCase); //Pattern which finds "=[name]" or "=[name].[column]"
        }

        /// <summary>
        /// Walks every query, renames references by query kind, and calls the matching save
        /// callback only when something changed and the callback is not null; a client query is
        /// saved under its ContentControlTitle. Queries of none of the three kinds are skipped.
        /// </summary>
        public static void UpdateReferencesInQueries(string oldName, string newName, IEnumerable<IQuery> allQueries,
            Action<string, ClientQuery> saveClientQuery, Action<UploadQuery> saveUploadQuery, Action<BatchTask> saveBatch)
        {
            foreach (var query in allQueries)
            {
                var clientQuery = query as ClientQuery;
                var uploadQuery = query as UploadQuery;
                var batch = query as BatchTask;

                if (clientQuery != null)
                {
                    if (UpdateReferencesInClientQuery(oldName, newName, clientQuery))
                    {
                        if (saveClientQuery != null)
                        {
                            saveClientQuery(clientQuery.ContentControlTitle, clientQuery);
                        }
                    }
                }
                else if (uploadQuery != null)
                {
                    if (UpdateUploadQueryReferences(uploadQuery, oldName, newName))
                    {
                        if (saveUploadQuery != null)
                        {
                            saveUploadQuery(uploadQuery);
                        }
                    }
                }
                else if (batch != null)
                {
                    if (UpdateReferencesInBatch(batch, oldName, newName))
                    {
                        if(saveBatch!=null)
                        {
                            saveBatch(batch);
                        }
                    }
                }
            }
        }

        private static bool UpdateReferencesInBatch(BatchTask batch, string oldName, string newName)
        {
            return new RenameReferencesInBatchTask().UpdateReferences(batch, oldName, newName);
        }

        /// <summary>
        /// Visitor that holds the names and a change flag in properties for the length of one
        /// UpdateReferences call; the override here handles upload statements.
        /// </summary>
        [BatchStatementImpl(Description = "Need to implement Visitor for each statement type")]
        class RenameReferencesInBatchTask : StatementVisitorBase<bool>
        {
            string OldName { get; set; }
            string NewName { get; set; }
            bool IsUpdated { get; set; }

            /// <summary>
            /// Throws for a null batch task, resets IsUpdated so the instance can be reused, then
            /// visits every statement the task returns.
            /// </summary>
            public bool UpdateReferences(BatchTask batchTask, string oldName, string newName)
            {
                if (batchTask == null)
                {
                    throw new Exception("'batchTask' cannot be null.");
                }

                OldName = oldName;
                NewName = newName;
                IsUpdated = false;

                foreach (var statement in batchTask.GetAllStatements())
                {
                    Visit(statement);
                }

                return IsUpdated;
            }

            public override bool Visit(UploadStatement statement)
            {
                // The or-assignment keeps IsUpdated true once any upload statement has changed.
                IsUpdated |= ReferenceOperations.UpdateUploadQueryReferences(statement.UploadQuery, OldName, NewName);
                return true;
            }

        }
    }
}
