/*
 * Reads and writes the client's files through a single shared XML serializer. These files are user
 * settings, data source lists, temporary snippets, workspace folders, suggestion-list folders and
 * help documentation. Most folders sit under the PrivateSavedQueriesPath taken from the client
 * config, so Initialize must run before any method that reads Client. Otherwise the call on a null
 * Client throws NullReferenceException. Folders are created on demand when a method needs them.
 * Load failures are either logged and rethrown or logged and turned into null, depending on the
 * method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Contracts.Contract;
using AtlasSnippet = RalsaZo.Atlas.Common.PCL.PresentationLayer.AtlasSnippet;
using DataPlatform = RalsaZo.Atlas.Common.PCL.DataPlatform;
using RalsaZo.Atlas.Common.PCL.Serialization;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;

namespace RalsaZo.Atlas.CommonClient
{
    public class AtlasIO : IAtlasIO
    {
        /// <summary>
        /// A relative name that AtlasFile resolves. This class never builds a full path for it.
        /// </summary>
        private const string UserSettingsFileName = "usersettings.xml";
        /// <summary>
        /// Stored without the dot. Callers add "*." or "." as needed.
        /// </summary>
        private static string DataSourceListExtension { get { return "atlastables"; } }

        /// <summary>
        /// Appended to temp snippet names and used in dialog filters.
        /// </summary>
        public static string SnippetExtension { get { return "atlassnippet"; } }

        private IAtlasClientService Client { get; set; }

        /// <summary>
        /// Returns null when no settings file exists. A read or deserialize error is logged with
        /// its message and then rethrown, so callers still get the original exception.
        /// </summary>
        public AtlasUserSettings LoadUserSettings()
        {
            try
            {
                if (AtlasFile.FileExists(UserSettingsFileName))
                {
                    using (var fs = AtlasFile.OpenStream(UserSettingsFileName, FileMode.Open, FileAccess.Read))
                    {
                        return Serializer.ReadObject<AtlasUserSettings>(fs);
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(
                    String.Format("Failed to load user settings: {0}", e.Message),
                    AtlasEventLog.EventType.Error,
                    AtlasEventLog.EventSource.Client);
                throw;
            }
        }

        /// <summary>
        /// Serializes to memory and loads the result into an XmlDocument, because
        /// AtlasFile.SaveWithBak takes a document rather than an object.
        /// </summary>
        public void SaveUserSettings(AtlasUserSettings userSettings)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Serializer.WriteObject(ms, userSettings);

                XmlDocument doc = new XmlDocument();
                // After WriteObject the stream sits at its end. Without rewinding, doc.Load would
                // read nothing and fail.
                ms.Position = 0;
                doc.Load(ms);

                AtlasFile.SaveWithBak(doc, UserSettingsFileName);
            }
        }

        /// <summary>
        /// These keys serve as temp snippet names. For example, "Report.Copy" becomes
        /// "Report.Copy.atlassnippet" in the temp folder.
        /// </summary>
        public static string TempSnippetReportKey { get { return "Report.Copy";} }
        public static string TempSnippetUploadKey { get { return "Upload.Copy"; } }
        public static string TempSnippetBatchKey { get { return "Batch.Copy"; } }

        /// <summary>
        /// A null or empty path, or a file that does not exist, gives null. Any I/O or deserialize
        /// error is logged together with the path and rethrown.
        /// </summary>
        public AtlasDataSourceList LoadDataSourceList(string fullPath)
        {
            try
            {
                if (!string.IsNullOrEmpty(fullPath))
                {
                    FileInfo file = new FileInfo(fullPath);
                    if (file.Exists)
                    {
                        using (FileStream fileStream = file.OpenRead())
                        {
                            // The private overload also fills in missing DateAdded values and
                            // records the file's full path in FileName.
                            return LoadDataSourceList(fileStream, file);
                        }
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(
                        String.Format("Failed to load datasource list file: {0} ({1})", fullPath, e.Message),
                        AtlasEventLog.EventType.Error,
                        AtlasEventLog.EventSource.Client);
                throw;
            }
        }

        /// <summary>
        /// Any existing file is deleted before a new one is created, so nothing from the previous
        /// contents survives.
        /// </summary>
        public void SaveDataSourceList(AtlasDataSourceList dsList, string fullPath)
        {
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }

            using (FileStream fs = File.Open(fullPath, FileMode.Create))
            {
                Serializer.WriteObject(fs, dsList);
            }
        }

        /// <summary>
        /// Returns a file-dialog filter in "label|pattern" form, for example "Atlas
        /// Snippet|*.atlassnippet". Any other type throws NotSupportedException.
        /// </summary>
        public string GetDialogFilter(Type type)
        {
            if (type == typeof(AtlasDataSourceList))
            {
                return "Atlas Data Source List|*." + DataSourceListExtension;
            }

            if (type == typeof(AtlasSnippet))
            {
                return "Atlas Snippet|*." + SnippetExtension;
            }
            if (type == typeof(Project))
            {
                return Workspace.PROJECT_DIALOG_FILTER;
            }

            throw new NotSupportedException(String.Format("Unknown type: '{0}'", type));
        }

        /// <summary>
        /// Stores the service whose client config supplies PrivateSavedQueriesPath to the
        /// workspace, suggestion-list and documentation methods.
        /// </summary>
        void IAtlasIO.Initialize(IAtlasClientService client)
        {
            Client = client;
        }

        /// <summary>
        /// A public wrapper that shares the same XML serializer with other classes, including
        /// Documentation.Load and Save.
        /// </summary>
        public static void Serialize<T>(T query, Stream stream)
        {
            Serializer.WriteObject(stream, query);
        }

        public static T Deserialize<T>(Stream ms)
        {
            return Serializer.ReadObject<T>(ms);
        }

        /// <summary>
        /// Each access returns AtlasSerializer.Xml, so every read and write in this class uses the
        /// same format.
        /// </summary>
        private static ISerializer Serializer 
        { 
            get { return AtlasSerializer.Xml; }
        }

        /// <summary>
        /// Folder name of the workspace that is returned when the root has no subfolders.
        /// </summary>
        private static string DefaultWorkspaceDirName = "Local";
        /// <summary>
        /// Name of the suggestion-list folder that is created on demand and flagged IsDefault.
        /// Matching against it ignores case.
        /// </summary>
        private static string DefaultTableSuggestionListName = "Suggestions";

        /// <summary>
        /// Each subfolder of the workspace root becomes one Workspace. When there are none, a
        /// single "Local" workspace is returned in their place. An empty array comes back only if
        /// the root still does not exist.
        /// </summary>
        public IEnumerable<IWorkspace> LoadWorkspaces()
        {
            DirectoryInfo rootDirectory = GetWorkspaceRootDirectory();
            if (rootDirectory.Exists)
            {
                // ToArray makes sure the directory listing is read once, before Any and the
                // return.
                Workspace[] workspaces = rootDirectory.GetDirectories().Select(dir => new Workspace(dir)).ToArray();
                return workspaces.Any() ? workspaces : new[] { CreateDefaultWorkspace() };
            }
            return new IWorkspace[0];
        }

        public IWorkspace CreateWorkspace(string workspaceTitle)
        {
            // CreateSubdirectory returns the existing folder when one with this title is already
            // there, so reusing a title gives the same workspace folder.
            return new Workspace(GetWorkspaceRootDirectory().CreateSubdirectory(workspaceTitle));
        }

        private DirectoryInfo GetTempDirectory()
        {
            var tempDirectory = AtlasFile.GetTempDirectory();
            if (!tempDirectory.Exists)
            {
                tempDirectory.Create();
                // DirectoryInfo caches its state, so Refresh is needed for Exists to reflect the
                // folder that was just created.
                tempDirectory.Refresh();
            }
            return tempDirectory;
        }

        public DirectoryInfo GetWorkspaceRootDirectory()
        {
            // The path is PrivateSavedQueriesPath\Workspaces. It is created here if missing, so
            // callers can expect it to exist on return.
            DirectoryInfo rootDirectory = new DirectoryInfo(Path.Combine(Client.GetClientConfig().PrivateSavedQueriesPath, "Workspaces"));
            if (!rootDirectory.Exists)
            {
                rootDirectory.Create();
                rootDirectory.Refresh();
            }
            return rootDirectory;
        }

        public void DeleteWorkspace(IWorkspace workspace)
        {
            workspace.Delete();
        }

        public void RenameWorkspace(IWorkspace workspace, string newTitle)
        {
            workspace.Rename(newTitle);
        }

        public IWorkspace DuplicateWorkspace(IWorkspace workspace)
        {
            return workspace.Duplicate();
        }

        /// <summary>
        /// Writes the snippet to "&lt;name&gt;.atlassnippet" in the temp folder, replacing any
        /// earlier snippet saved under that name.
        /// </summary>
        public void SaveTempSnippet(string name, AtlasSnippet snippet)
        {
            var file = GetTempSnippetFile(name);
            // OpenWrite does not truncate. Without deleting first, a shorter snippet would leave
            // the tail of the old file behind and corrupt the XML.
            if (file.Exists)
            {
                file.Delete();
            }
            using (var fs = file.OpenWrite())
            {
                Serialize(snippet, fs);
            }
        }

        /// <summary>
        /// Unlike LoadUserSettings, any failure here is logged and turned into null. A missing
        /// snippet and an unreadable one therefore look the same to callers.
        /// </summary>
        public AtlasSnippet GetTempSnippet(string name)
        {
            try
            {
                var file = GetTempSnippetFile(name);
                if (file.Exists)
                {
                    using (var fs = file.OpenRead())
                    {
                        return Deserialize<AtlasSnippet>(fs);
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                AtlasEventLog.Write(String.Format("Failed to load temporary snippet file '{0}'", name), e);
                return null;
            }
        }

        /// <summary>
        /// Maps each subfolder under "Data sources" to a TableSuggestionList titled with the folder
        /// name. The list holds every *.atlastables file in that folder. The "Suggestions" folder
        /// is always created first, so it always appears, flagged IsDefault. A file that fails to
        /// load throws out of this method with no logging.
        /// </summary>
        public DataSourceListCollection GetDataSourceListFiles()
        {
            DirectoryInfo rootDir = GetDataSourceSuggestionsDirectory();

            DataSourceListCollection map = new DataSourceListCollection();
            foreach (DirectoryInfo subDir in rootDir.GetDirectories())
            {
                string title = subDir.Name;
                FileInfo[] files = subDir.GetFiles("*." + DataSourceListExtension);
                // IsDefault compares against "Suggestions" ignoring case, so a folder named
                // "SUGGESTIONS" is also flagged.
                var suggestionsList = new TableSuggestionList(title) {IsDefault = title.Equals(DefaultTableSuggestionListName, StringComparison.InvariantCultureIgnoreCase)};
                map.Add(title, suggestionsList);
                foreach (FileInfo file in files)
                {
                    using (FileStream fileStream = file.OpenRead())
                    {
                        AtlasDataSourceList list = LoadDataSourceList(fileStream, file);
                        suggestionsList.Add(list);
                    }
                }
            }
            return map;
        }

        /// <summary>
        /// Shared by both loading paths.
        /// </summary>
        private static AtlasDataSourceList LoadDataSourceList(FileStream stream, FileInfo file)
        {
            AtlasDataSourceList list = Deserialize<AtlasDataSourceList>(stream);

            // For compatibility with xml files that have no DateAdded
            foreach (DataSourceEntry entry in list.DataSources)
            {
                // Entries from older files deserialize with a null DateAdded. They are stamped
                // with the load time, so later code can rely on a value.
                if(!entry.DateAdded.HasValue)
                {
                    entry.DateAdded = DateTime.Now;
                }
            }
            // FileName is not a serialized member, so it is set here to the path the list was
            // actually read from.
            list.FileName = file.FullName;
            return list;
        }

        /// <summary>
        /// Ensures both PrivateSavedQueriesPath\Data sources and its "Suggestions" subfolder exist,
        /// and returns the outer folder.
        /// </summary>
        private DirectoryInfo GetDataSourceSuggestionsDirectory()
        {
            DirectoryInfo dir = new DirectoryInfo(Path.Combine(Client.GetClientConfig().PrivateSavedQueriesPath, "Data sources"));
            if (!dir.Exists)
            {
                dir.Create();
            }

            DirectoryInfo defaultSubDir = new DirectoryInfo(Path.Combine(dir.FullName, DefaultTableSuggestionListName));
            if (!defaultSubDir.Exists)
            {
                defaultSubDir.Create();
            }

            return dir;
        }
        /// <summary>
        /// Saves into the subfolder named suggestionTitle, which is created if missing. The file is
        /// named after the list's Connection. For example, connection "Prod" gives
        /// "Prod.atlastables", so saving another list for the same connection into the same folder
        /// replaces the earlier file.
        /// </summary>
        public void SaveDataSourceList(string suggestionTitle, AtlasDataSourceList list)
        {
            DirectoryInfo subDir = GetDataSourceSuggestionsDirectory().CreateSubdirectory(suggestionTitle);

            string fileName = list.Connection + "." + DataSourceListExtension;
            FileInfo file = new FileInfo(Path.Combine(subDir.FullName, fileName));
            if (file.Exists)
            {
                // Needed because OpenWrite keeps any bytes past the new end of the file.
                file.Delete();
            }

            using (FileStream fs = file.OpenWrite())
            {
                Serialize(list, fs);
            }
        }

        /// <summary>
        /// Does nothing when oldTitle has no folder. Moving onto a folder that already exists
        /// throws an IOException.
        /// </summary>
        public void RenameSuggestionList(string oldTitle, string newTitle)
        {
            DirectoryInfo dir = GetDataSourceSuggestionsDirectory();
            DirectoryInfo oldSubDir = new DirectoryInfo(Path.Combine(dir.FullName, oldTitle));
            if (oldSubDir.Exists)
            {
                oldSubDir.MoveTo(Path.Combine(dir.FullName, newTitle));
            }
        }

        /// <summary>
        /// Copies only the files directly in the source folder, not any nested folders. Both
        /// folders are created through CreateSubdirectory first. CopyTo does not overwrite, so a
        /// file name already present in the destination throws.
        /// </summary>
        public void DuplicateSuggestionList(string originalTitle, string newTitle)
        {
            DirectoryInfo rootDir = GetDataSourceSuggestionsDirectory();
            var sourceDir = rootDir.CreateSubdirectory(originalTitle);
            var destinationDir = rootDir.CreateSubdirectory(newTitle);
            if (sourceDir.Exists)
            {
                if (!destinationDir.Exists) destinationDir.Create();
                foreach (var file in sourceDir.GetFiles())
                {
                    file.CopyTo(Path.Combine(destinationDir.FullName, file.Name));
                }
            }
        }

        /// <summary>
        /// The folder is obtained through CreateSubdirectory, so it exists at this point. It is
        /// then removed recursively together with all its list files.
        /// </summary>
        public void DeleteSuggestionList(string title)
        {
            DirectoryInfo dir = GetDataSourceSuggestionsDirectory().CreateSubdirectory(title);
            if (dir.Exists)
            {
                dir.Delete(true);
            }
        }

        /// <summary>
        /// Reads the first *.help.xml file found directly in PrivateSavedQueriesPath, or returns
        /// null if there is none. GetFiles does not guarantee an order, so with several matches the
        /// choice is not fixed.
        /// </summary>
        public Documentation GetDocumentation()
        {
            var directory = new DirectoryInfo(Client.GetClientConfig().PrivateSavedQueriesPath);
            FileInfo file = directory.GetFiles("*.help.xml").FirstOrDefault();
            Documentation documentation;
            if (file != null)
            {
                using (var fs = file.OpenRead())
                {
                    documentation = Deserialize<Documentation>(fs);
                }
            }
            else
            {
                return null;
            }

            return documentation;
        }

        /// <summary>
        /// Returns PrivateSavedQueriesPath\Defaults, creating it if missing.
        /// </summary>
        private DirectoryInfo GetDefaultSettingsDirectory()
        {
            DirectoryInfo directory = new DirectoryInfo(Path.Combine(Client.GetClientConfig().PrivateSavedQueriesPath, "Defaults"));
            if (!directory.Exists)
            {
                directory.Create();
            }
            return directory;
        }

        private FileInfo GetTempSnippetFile(string name)
        {
            // The temp folder comes from AtlasFile and is created first if needed.
            return new FileInfo(Path.Combine(GetTempDirectory().FullName, string.Format("{0}.{1}", name, SnippetExtension)));
        }

        private IWorkspace CreateDefaultWorkspace()
        {
            // This only builds the DirectoryInfo. Nothing in this method creates the "Local"
            // folder on disk.
            return new Workspace(new DirectoryInfo(Path.Combine(GetWorkspaceRootDirectory().FullName, DefaultWorkspaceDirName)));
        }

        public static bool IsDefaultSuggestionList(string suggestionListTitle)
        {
            // Case-insensitive. For example, "suggestions" returns true, while null returns false.
            return String.Equals(suggestionListTitle, DefaultTableSuggestionListName, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
