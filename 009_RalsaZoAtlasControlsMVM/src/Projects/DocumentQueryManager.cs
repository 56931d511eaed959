/*
 * Holds a document's saved queries, projects, upload queries, parameters and batch tasks in
 * memory, with no persistence of its own. Queries are keyed by content id, projects by id, and
 * upload queries and batch tasks by their Title, while parameters sit in a list matched by exact
 * name. Saving under an existing key replaces the entry. Deleting an absent key does nothing.
 * Renames move the same object to its new key.
 */
namespace RalsaZo.Atlas.Controls.MVM.Projects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using RalsaZo.Atlas.Common.Extensions;
    using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
    using RalsaZo.Atlas.Common.PCL.Batch;
    using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
    using RalsaZo.Atlas.Controls.MVM.DocumentQueryManager;

    public class DocumentQueryManager : IDocumentQueryManager
    {
        /// <summary>
        /// Created lazily by the BatchTasks getter, so it stays null until first read; setting null
        /// makes the next read create a fresh empty dictionary.
        /// </summary>
        private Dictionary<string, BatchTask> _batchTasks;

        public DocumentQueryManager()
        {
            ContentIdToQueryLookup = new Dictionary<string, ClientQuery>();
            Projects = new Dictionary<string, Project>();
            UploadQueries = new Dictionary<string, UploadQuery>();
            Parameters = new List<DocumentParameter>();
        }

        public Dictionary<string, ClientQuery> ContentIdToQueryLookup { get; set; }
        public Dictionary<string, Project> Projects { get; set; }
        public Dictionary<string, UploadQuery> UploadQueries { get; set; }
        public Dictionary<string, BatchTask> BatchTasks
        {
            get { return _batchTasks ?? (_batchTasks = new Dictionary<string, BatchTask>()); }
            set { _batchTasks = value; }
        }
        public List<DocumentParameter> Parameters { get; set; }

        public void SaveQuery(string id, ClientQuery query)
        {
            // The indexer adds or replaces, so saving under an id already in use silently
            // overwrites the earlier query.
            ContentIdToQueryLookup[id] = query;
        }

        public void DeleteQuery(string id)
        {
            if (ContentIdToQueryLookup.ContainsKey(id))
                ContentIdToQueryLookup.Remove(id);
        }

        public ClientQuery GetQuery(string id)
        {
            ClientQuery query;
            // TryGetValue leaves query null when the id is missing, so callers get null instead of
            // a KeyNotFoundException.
            ContentIdToQueryLookup.TryGetValue(id, out query);
            return query;
        }

        public List<ClientQuery> GetSavedQueries()
        {
            // ToList returns a snapshot copy; later saves or deletes do not change a list already
            // handed out.
            return ContentIdToQueryLookup.Values.ToList();
        }

        public List<ClientQuery> GetQueriesReferingTo(string controlName)
        {
            throw new NotImplementedException();
        }

        public void SaveProject(string id, Project project)
        {
            this.Projects[id] = project;
        }

        public Project GetProject(string id)
        {
            Project project = null;
            this.Projects.TryGetValue(id, out project);
            return project;
        }

        public List<UploadQuery> GetUploadQueries()
        {
            return UploadQueries.Values.ToList();
        }

        public void SaveUploadQuery(UploadQuery query)
        {
            // Keyed by Title, so a second upload query with the same title replaces the first, and
            // DeleteUploadQuery expects that title as its id.
            UploadQueries[query.Title] = query;
        }

        public void DeleteUploadQuery(string id)
        {
            UploadQueries.Remove(id);
        }

        public List<DocumentParameter> GetParameters()
        {
            // Returns the stored list itself, so changes a caller makes to it change the
            // document's parameters.
            return Parameters;
        }

        public void DeleteParameter(string parameterName)
        {
            // Matching is exact and case-sensitive, and only the first match is removed; an entry
            // with a null Name would throw here.
            var matchedP = Parameters.FirstOrDefault(p => p.Name.Equals(parameterName));
            if (matchedP != null)
                Parameters.Remove(matchedP);
        }

        public void SaveParameter(DocumentParameter parameter)
        {
            // Acts as an upsert: when the name exists, only Value is copied onto the stored
            // object, and the passed instance is not kept.
            var foundP = GetParameter(parameter.Name);
            if (foundP == null)
                Parameters.Add(parameter);
            else
                foundP.Value = parameter.Value;
        }

        public DocumentParameter GetParameter(string parameterName)
        {
            return Parameters.FirstOrDefault(item => item.Name.Equals(parameterName));
        }

        public List<Project> GetProjects()
        {
            return new List<Project>();
        }

        public List<BatchTask> GetBatchTasks()
        {
            return BatchTasks.Values.ToList();
        }

        public void SaveBatchTask(BatchTask task)
        {
            // Keyed by Title, so saving a task with an existing title replaces the stored one.
            BatchTasks[task.Title] = task;
        }

        public void DeleteBatchTask(BatchTask task)
        {
            // Looks up by the task's current Title, so a task renamed after saving is not found
            // and nothing is removed.
            BatchTasks.Remove(task.Title);
        }

        public void RenameSavedQuery(string oldName, string newName)
        {
            ClientQuery query;
            ContentIdToQueryLookup.TryGetValue(oldName, out query);
            // The old key is removed before the add, so renaming to the same name works; a missing
            // oldName changes nothing.
            ContentIdToQueryLookup.Remove(oldName);
            if (query != null)
            {
                query.RenameAndUpdateReference(newName);
                // Add throws ArgumentException if newName already holds another query, after the
                // old entry has already been removed.
                ContentIdToQueryLookup.Add(newName, query);
            }
        }

        public void DeleteProject(string id)
        {
            this.Projects.Remove(id);
        }

        public void RenameProjects(string oldName, string newName)
        {
            var project = GetProject(oldName);
            // A missing oldName leaves the dictionary unchanged; otherwise the same object moves
            // to newName, replacing any project stored there.
            if (project != null)
            {
                DeleteProject(oldName);
                SaveProject(newName, project);
            }
        }

        public void RemoveUnusedQueries(Predicate<string> isContentExist)
        {
            // Iterates a copy of the entries, because removing from the dictionary while
            // enumerating it would throw InvalidOperationException.
            foreach (var entry in this.ContentIdToQueryLookup.ToList())
            {
                var controlName = entry.Key;
                // Only queries whose content id the predicate rejects are removed;
                // Projects is not touched.
                if (!isContentExist(controlName))
                    DeleteQuery(controlName);
            }
        }

        public List<string> GetProjectNames()
        {
            return this.Projects.Keys.ToList();
        }
    }
}
