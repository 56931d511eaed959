/*
 * Callback that saves a project under the given project id.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;

namespace RalsaZo.Atlas.CommonClient.AddIn.ReplaceConnections
{
    public delegate void SaveProjectDelegate(string projectId, Project project);
}
