/*
 * Turns a project or a single query into a tree of replacer objects for renaming data connections.
 * Queries are dispatched by runtime type. Client queries contribute their non-local server
 * connections and one nested project replacer per drill-down; upload queries contribute each
 * template's connection and nested replacers for column calculation queries; batch tasks
 * contribute the connections of their upload statements. A project becomes one nested query
 * replacer per client query, upload query and batch task, all sharing one save manager, so the
 * build recurses through drill-down projects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Common.PCL.Batch.Statements;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.CommonClient.AddIn.Excel.Parser;

namespace RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections
{
    public class ReplaceConnectionBuilder
    {
        public ReplaceProjectConnections BuildForProject(string projectId, Project project,
            SaveProjectDelegate saveProject)
        {
            var context = new ReplaceConnectionsBuildContext();
            BuildProjectConnections(project, context);
            // A project must yield no direct connections; otherwise this throws, listing their
            // names separated by commas.
            if (context.Connections.Any())
            {
                var joinedLabelNames = string.Join(", ", context.Connections.Select(item => item.Name));
                throw new Exception("Project should not have any data connections.\n" + joinedLabelNames);
            }

            return BuildForProject(projectId, project, saveProject, context.NestedConnections);
        }

        public ReplaceProjectConnections BuildForProject(string projectId, Project project,
            SaveProjectDelegate saveProject,
            IEnumerable<IReplaceQueryConnections> nestedConnections)
        {
            return new ReplaceProjectConnections(projectId, project, saveProject, nestedConnections);
        }

        public ReplaceQueryConnections BuildForQuery(IQuery query, IReplaceQuerySaveManager saveManager)
        {
            var context = new ReplaceConnectionsBuildContext();
            BuildQueryConnections(query, context);
            return BuildForQuery(query, saveManager, context.Connections, context.NestedConnections);
        }

        public ReplaceQueryConnections BuildForQuery(IQuery query, IReplaceQuerySaveManager saveManager,
            IEnumerable<IReplaceDataConnection> connections, List<IReplaceQueryConnections> nestedConnections)
        {
            return new ReplaceQueryConnections(query, saveManager, connections, nestedConnections);
        }

        private void BuildQueryConnections(IQuery query, ReplaceConnectionsBuildContext context)
        {
            // Checked in the order client, upload, batch; any other IQuery type leaves the context
            // empty.
            var clientQuery = query as ClientQuery;
            if (clientQuery != null)
            {
                BuildClientQueryConnections(clientQuery, context);
                return;
            }

            var uploadQuery = query as UploadQuery;
            if (uploadQuery != null)
            {
                BuildUploadQueryConnections(uploadQuery, context);
                return;
            }

            var batchTask = query as BatchTask;
            if (batchTask != null)
            {
                BuildBatchConnections(batchTask, context);
            }
        }

        private void BuildProjectConnections(Project project, ReplaceConnectionsBuildContext context)
        {
            var clientQueries = project.ContentIdToPresentationQueryDict.Values;
            var uploadQueries = project.UploadQueries.Values;
            var batchTasks = project.BatchTasks.Values;

            // The empty IQuery array seeds the chain so that three differently typed collections
            // join as one sequence: client queries, then upload queries, then batch tasks.
            var allQueries = new IQuery[] {}.Concat(clientQueries).Concat(uploadQueries).Concat(batchTasks);

            // Every query of the project shares this one save manager.
            var saveManager = new ProjectReplaceQuerySaveManager(project);
            foreach (var query in allQueries)
            {
                context.NestedConnections.Add(BuildForQuery(query, saveManager));
            }
        }

        private void BuildBatchConnections(BatchTask batch, ReplaceConnectionsBuildContext context)
        {
            // Upload statements' connections go into the batch's own context, so they are renamed
            // and saved as part of the batch task.
            var uploadStatements = batch.GetAllStatements().OfType<UploadStatement>().ToList();
            if (uploadStatements.Any())
            {
                foreach (var uploadStatement in uploadStatements)
                {
                    BuildUploadQueryConnections(uploadStatement.UploadQuery, context);
                }
            }
        }

        private void BuildClientQueryConnections(ClientQuery query, ReplaceConnectionsBuildContext context)
        {
            var unionQuery = query.UnionQuery;
            if (unionQuery != null)
            {
                // Local connections are excluded; a null UnionQuery skips this step, but
                // drill-downs are still processed.
                var dataConnections = unionQuery.MasterQueries
                    .SelectMany(master => master.ServerQueries.Select(server => server.DataConnection))
                    .Where(connectionItem => !connectionItem.IsLocal);

                foreach (var connection in dataConnections)
                {
                    context.Connections.Add(new ReplaceDataConnection(connection));
                }
            }

            foreach (var drillDown in query.ContextQueries)
            {
                var drillDownProject = drillDown.Project;

                // Each drill-down's project becomes its own nested project replacer whose save
                // delegate assigns the updated project back onto the drill-down.
                var nested = BuildForProject(drillDownProject.Name, drillDownProject, saveProject: (_, updated) =>
                {
                    // Save in - memory object (projects are cached)
                    drillDown.Project = updated;
                });

                context.NestedConnections.Add(nested);
            }
        }

        private void BuildUploadQueryConnections(UploadQuery query, ReplaceConnectionsBuildContext context)
        {
            foreach (var template in query.UploadTemplates)
            {
                var connection = template.Query.DataConnection;
                // Unlike server connections of client queries, template connections are added
                // without a local check.
                context.Connections.Add(new ReplaceDataConnection(connection));

                foreach (var uploadColumn in template.Columns)
                {
                    var calculationQuery = uploadColumn.GetCalculationQuery();
                    if (calculationQuery != null)
                    {
                        // Calculation queries are built recursively with a
                        // NullReplaceQuerySaveManager instead of a save manager tied to this
                        // query.
                        context.NestedConnections.Add(BuildForQuery(calculationQuery, new NullReplaceQuerySaveManager()));
                    }
                }
            }
        }
    }
}
