/*
 * Stores replaced queries, upload queries and batch tasks on the Project given to the constructor,
 * assigning each through the string indexer of the matching collection. Client queries are keyed
 * by their query id, while upload queries and batch tasks are keyed by their title.
 */
namespace RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections
{
    using RalsaZo.Atlas.Common.PCL.Batch;
    using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
    using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

    public class ProjectReplaceQuerySaveManager : IReplaceQuerySaveManager
    {
        public ProjectReplaceQuerySaveManager(Project project)
        {
            Project = project;
        }

        private Project Project { get; }

        public void SaveQuery(string queryId, ClientQuery clientQuery)
        {
            Project.ContentIdToPresentationQueryDict[queryId] = clientQuery;
        }

        public void SaveUploadQuery(UploadQuery uploadQuery)
        {
            // A later upload query with the same Title is written to the same key as an earlier
            // one.
            Project.UploadQueries[uploadQuery.Title] = uploadQuery;
        }

        public void SaveBatchTask(BatchTask batchTask)
        {
            Project.BatchTasks[batchTask.Title] = batchTask;
        }
    }
}
