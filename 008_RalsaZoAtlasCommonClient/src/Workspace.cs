/*
 * Manages a project folder on disk that holds snippet files under a "Snippets" subfolder. The
 * constructor creates both folders when they are missing, so later calls can assume they exist.
 * Listing returns snippets from the Snippets folder and from its direct subfolders, each tagged
 * with a directory label. Saving and loading go through AtlasIO serialization. Duplicate, Rename
 * and Delete act on the whole root folder, and Rename re-derives SnippetsDirectory from the new
 * location.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient
{
    public class Workspace : IWorkspace
    {
        public static string PROJECT_EXTENSION
        {
            get
            {
                return ".atlaspresentaton";
            }
        }

        /// <summary>
        /// Uses the "description|pattern" form of file dialog filters, with the extension appearing
        /// once in each half.
        /// </summary>
        public static string PROJECT_DIALOG_FILTER
        {
            get
            {
                return "Atlas Projects (*" + PROJECT_EXTENSION + ")|*" + PROJECT_EXTENSION;
            }
        }

        public string Title { get; set; }

        private DirectoryInfo RootDirectory { get; set; }
        public DirectoryInfo SnippetsDirectory { get; set; }
        
        private const string SnippetsDirectoryName = "Snippets";

        /// <summary>
        /// Title is taken from the folder name, not from file content. Refresh makes each
        /// DirectoryInfo report Exists as true after Create.
        /// </summary>
        public Workspace(DirectoryInfo dir)
        {
            RootDirectory = dir;
            Title = dir.Name;

            SnippetsDirectory = new DirectoryInfo(Path.Combine(RootDirectory.FullName, SnippetsDirectoryName));

            if (!RootDirectory.Exists)
            {
                RootDirectory.Create();
                RootDirectory.Refresh();
            }
            if (!SnippetsDirectory.Exists)
            {
                SnippetsDirectory.Create();
                SnippetsDirectory.Refresh();
            }
        }

        /// <summary>
        /// Snippets in the Snippets folder itself are labelled with Title, and those in each
        /// subfolder with that subfolder's name. Only one level of subfolders is read.
        /// </summary>
        public IEnumerable<SnippetFileInfo> GetSnippets()
        {
            var rootSnippets = GetSnippets(SnippetsDirectory, Title);

            var childSnippets = SnippetsDirectory.GetDirectories().SelectMany(dir => GetSnippets(dir, dir.Name)); //flatMap

            return rootSnippets.Concat(childSnippets);
        }

        /// <summary>
        /// Files are ordered by last access time with the newest first, within each directory only.
        /// The concatenated sequence is not re-sorted across directories.
        /// </summary>
        public IEnumerable<SnippetFileInfo> GetSnippets(DirectoryInfo dir, string directoryName)
        {
            var snippets = from file in dir.GetFiles("*." + AtlasIO.SnippetExtension, SearchOption.TopDirectoryOnly)
                           orderby file.LastAccessTime descending
                           select new SnippetFileInfo(new AtlasSavedQuery() { Name = Path.GetFileNameWithoutExtension(file.Name), Directory = directoryName, Location = SavedQueryLocation.Local }, file.FullName);
            return snippets;
        }

        public void Delete()
        {
            RootDirectory.Delete(true);
        }

        /// <summary>
        /// Copies the whole tree next to the original. For project "X" it tries "X-copy" first,
        /// then "X-copy1", "X-copy2" and so on, until it finds a name no directory has yet.
        /// </summary>
        public IWorkspace Duplicate()
        {
            DirectoryInfo oldProjectDir = RootDirectory;
            DirectoryInfo projectParentDir = oldProjectDir.Parent;

            string finalProjectPath;
            string nameSuffix = "-copy";
            string oldProjectName = oldProjectDir.Name;
            
            string candidatePath = Path.Combine(projectParentDir.FullName, oldProjectName + nameSuffix);
            int num = 1;

            //Start with number-less suffix, and increment number until the other one
            //doesn't exist
            while (Directory.Exists(candidatePath))
            {
                candidatePath = Path.Combine(projectParentDir.FullName, oldProjectName + nameSuffix + num);
                num++;
            }

            DirectoryCopy(oldProjectDir.FullName, candidatePath, true);

            finalProjectPath = candidatePath;

            return new Workspace(new DirectoryInfo(finalProjectPath));
        }

        public void Rename(string newTitle)
        {
            // This moves the folder and updates Title and SnippetsDirectory.
            RootDirectory.MoveTo(Path.Combine(RootDirectory.Parent.FullName, newTitle));
            Title = RootDirectory.Name;
            SnippetsDirectory = new DirectoryInfo(Path.Combine(RootDirectory.FullName, SnippetsDirectoryName));
        }

        /// <summary>
        /// Copies files and then recurses into subfolders. CopyTo is called with overwrite false,
        /// so a file that already exists at the destination throws.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string tempPath = Path.Combine(destDirName, file.Name);
                file.CopyTo(tempPath, false);
            }

            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, tempPath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// GetSnippetFile decides the path, and a missing subfolder is created before the stream
        /// opens. FileMode.Create writes a fresh file whether or not one was there.
        /// </summary>
        public void SaveSnippet(AtlasSnippet snippet, string subDirectoryName, string fileTitle, bool isOverwrite)
        {
            var snippetFile = GetSnippetFile(subDirectoryName, fileTitle);
            // Without isOverwrite an existing file is opened and truncated before it is written
            // over from the start.
            if (snippetFile.Exists && isOverwrite)
                snippetFile.Delete();

            DirectoryInfo parentDirectory = snippetFile.Directory;
            if (parentDirectory != null && !parentDirectory.Exists)
            {
                parentDirectory.Create();
                parentDirectory.Refresh();
            }

            using (var stream = snippetFile.Open(FileMode.Create, FileAccess.Write))
            {
                AtlasIO.Serialize(snippet, stream);
            }
        }

        /// <summary>
        /// A null or empty subDirectoryName puts the file straight in the Snippets folder. For
        /// example, ("Sales", "Q1") gives Snippets/Sales/Q1 with the snippet extension added.
        /// </summary>
        public FileInfo GetSnippetFile(string subDirectoryName, string fileTitle)
        {
            return new FileInfo(Path.Combine(string.IsNullOrEmpty(subDirectoryName) ? SnippetsDirectory.FullName : Path.Combine(SnippetsDirectory.FullName, subDirectoryName),
                                             string.Format("{0}.{1}", fileTitle, AtlasIO.SnippetExtension)));
        }

        /// <summary>
        /// Returns null when the path does not exist. LastFileName records the path exactly as
        /// passed in.
        /// </summary>
        public AtlasSnippet LoadSnippet(string fileName)
        {
            var file = new FileInfo(fileName);
            if (file.Exists)
            {
                using (var stream = file.OpenRead())
                {
                    var snippet = AtlasIO.Deserialize<AtlasSnippet>(stream);
                    if (snippet != null)
                    {
                        snippet.LastFileName = fileName;
                    }
                    return snippet;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks only for characters that are invalid in file names, so an empty title passes.
        /// </summary>
        public static bool IsValidProjectTitle(string projectTitle)
        {
            return projectTitle.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
    }

    /// <summary>
    /// Pairs the saved-query details shown for a snippet with the full path LoadSnippet needs.
    /// </summary>
    public class SnippetFileInfo
    {
        public AtlasSavedQuery QueryInfo { get; set; }
        public string FileName { get; set; }

        public SnippetFileInfo(AtlasSavedQuery queryInfo, string fileName)
        {
            QueryInfo = queryInfo;
            FileName = fileName;
        }
    }
}
