/*
 * A titled workspace that stores snippets in a directory. Snippets can be listed, saved into a
 * named subdirectory with optional overwrite, loaded by file name and located as files. The
 * workspace itself can be renamed, duplicated or deleted.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using System.Collections.Generic;
using System.IO;

namespace RalsaZo.Atlas.CommonClient
{
    public interface IWorkspace
    {
        string Title { get; set; }

        DirectoryInfo SnippetsDirectory { get; }

        IEnumerable<SnippetFileInfo> GetSnippets();

        void SaveSnippet(AtlasSnippet snippet, string subDirectoryName, string fileTitle,
            bool isOverwrite);

        AtlasSnippet LoadSnippet(string fileName);

        IEnumerable<SnippetFileInfo> GetSnippets(DirectoryInfo dir, string directoryName);

        void Delete();

        IWorkspace Duplicate();

        void Rename(string newTitle);

        FileInfo GetSnippetFile(string subDirectoryName, string fileTitle);
    }
}
