/*
 * Directory selector host: adds to INavigation an import request and the showing of one
 * directory's snippets in a workspace.
 */

using Telerik.Windows.Controls;
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.CommonClient;


namespace RalsaZo.Atlas.Controls.MVM.Wizards.SnippetsManager
{
    public interface ISnippetsDirectorySelectorCallback : INavigation
    {      
        void OnImportSnippet();
        void ShowSnippetsFolder(IWorkspace workspace, DirNode directory);
    }

}
