/*
 * Wraps a workspace as one tab on the main view, copying its title once at construction, so later
 * title changes are not seen.
 */
using RalsaZo.Atlas.Common.Extensions;
using RalsaZo.Atlas.CommonClient;
using GalaSoft.MvvmLight;


namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsLibrary
{
    /// <summary>
    /// Represents a single tab on the main view.
    /// </summary>
    public class WorkspaceViewModel : ViewModelBase
    {
        public IWorkspace Workspace { get; set; }

        public string Title { get; set; }

        public WorkspaceViewModel(IWorkspace workspace)
        {
            Workspace = workspace;
            // A null workspace leaves Title null; the design-time sample relies on this before
            // assigning its own title.
            if (workspace != null)
            {
                Title = Workspace.Title;
            }
        }

        /// <summary>
        /// For design time only.
        /// </summary>
        /// <param name="workspace"></param>
        /// <returns></returns>
        public static WorkspaceViewModel CreateSample(string workspace)
        {
            return new WorkspaceViewModel(null) { Title = workspace };
        }
    }
}
