/*
 * Groups the per-query replacers of one project. ReplaceAll runs every child without stopping
 * early. Only if at least one child reports a replacement does it pass the project id and project
 * to the save delegate; a null delegate means nothing is saved. GetConnections flattens the
 * connections of every child.
 */
using System.Collections.Generic;
using System.Linq;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;

namespace RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections
{
    public class ReplaceProjectConnections : ReplaceQueryConnectionsBase
    {
        private List<IReplaceQueryConnections> Connections { get; } = new List<IReplaceQueryConnections>();

        public ReplaceProjectConnections(string projectId, Project project,
            SaveProjectDelegate saveProjectAction,
            IEnumerable<IReplaceQueryConnections> connections)
        {
            ProjectId = projectId;
            Project = project;
            SaveProjectAction = saveProjectAction;

            Connections.AddRange(connections);
        }

        private SaveProjectDelegate SaveProjectAction { get; }

        public string ProjectId { get; }

        private Project Project { get; }

        private void SaveInDocument()
        {
            SaveProjectAction?.Invoke(ProjectId, Project);
        }

        public override bool ReplaceAll(Dictionary<string, string> replacements, ReplaceDataConnectionVisitor visitor)
        {
            var replaced = false;
            foreach (var connection in Connections)
            {
                if (connection.ReplaceAll(replacements, visitor))
                {
                    replaced = true;
                }
            }

            if (replaced)
            {
                SaveInDocument();
            }

            return replaced;
        }

        public override IEnumerable<IReplaceDataConnection> GetConnections()
        {
            return Connections.SelectMany(item => item.GetConnections());
        }
    }
}
