/*
 * Client persistence contract. It loads and saves user settings and data-source lists, either by
 * full path or by suggestion title, and renames, duplicates and deletes those lists by title. It
 * also manages workspaces under a root directory, keeps temporary snippets by name, and supplies
 * per-type dialog filters and documentation. Initialize receives the client service.
 */
using System.Collections.Generic;
using System.IO;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Contracts.Contract;

namespace RalsaZo.Atlas.CommonClient
{
    public interface IAtlasIO
    {
        AtlasUserSettings LoadUserSettings();

        void SaveUserSettings(AtlasUserSettings userSettings);

        AtlasDataSourceList LoadDataSourceList(string fullPath);

        void SaveDataSourceList(AtlasDataSourceList dsList, string fullPath);

        string GetDialogFilter(System.Type type);

        void Initialize(IAtlasClientService client);

        IEnumerable<IWorkspace> LoadWorkspaces();

        IWorkspace CreateWorkspace(string workspaceTitle);

        DirectoryInfo GetWorkspaceRootDirectory();

        void DeleteWorkspace(IWorkspace workspace);

        void RenameWorkspace(IWorkspace workspace, string newTitle);

        IWorkspace DuplicateWorkspace(IWorkspace workspace);

        void SaveTempSnippet(string name, AtlasSnippet snippet);

        AtlasSnippet GetTempSnippet(string name);

        DataSourceListCollection GetDataSourceListFiles();

        void SaveDataSourceList(string suggestionTitle, AtlasDataSourceList list);

        void RenameSuggestionList(string oldTitle, string newTitle);

        void DuplicateSuggestionList(string originalTitle, string newTitle);

        void DeleteSuggestionList(string title);

        Documentation GetDocumentation();
    }
}
