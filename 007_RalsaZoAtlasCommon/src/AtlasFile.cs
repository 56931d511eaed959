/*
 * Resolves product file names under one of three roots and reads, writes and deletes the files
 * there. GetPath picks the root, and FullName joins it with a name whose backslashes become the
 * platform separator; every public call goes through FullName. Objects are stored as XML named
 * after their type, and Save goes through SaveWithBak so the previous file is kept as .bak.
 * Writers create missing folders, while readers return a new object or null when the file is
 * absent.
 */
using System;
using System.IO;
using System.Xml;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Serialization;

namespace RalsaZo.Atlas.Common
{
    /// <summary>
    /// Files of the product under the user's application data (AppData), the machine's common
    /// application data (Common) or the server's data directory. Names may hold a sub folder.
    /// </summary>
    public static class AtlasFile
    {
        public enum AtlasIOLocation
        {
            AppData,
            Common,
            DataDirectory
        }

        public static string GetPath(AtlasIOLocation location)
        {
            switch (location)
            {
                case AtlasIOLocation.Common:
                    return ProductPath("ProgramData", Environment.SpecialFolder.CommonApplicationData);
                case AtlasIOLocation.DataDirectory:
                    // The DataDirectory value of the app domain wins when a host has set it;
                    // otherwise the program's base folder is used.
                    return AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppDomain.CurrentDomain.BaseDirectory;
                default:
                    return ProductPath("APPDATA", Environment.SpecialFolder.ApplicationData);
            }
        }

        private static string ProductPath(string variable, Environment.SpecialFolder folder)
        {
            // A set, non-empty environment variable overrides the special folder, and the company
            // and product folders are appended either way.
            string root = Environment.GetEnvironmentVariable(variable);
            return Path.Combine(string.IsNullOrEmpty(root) ? Environment.GetFolderPath(folder) : root,
                Constants.IO.COMPANY_FOLDER_NAME, Constants.IO.PRODUCT_FOLDER_NAME);
        }

        private static string FullName(string file, AtlasIOLocation location)
        {
            // Converts backslashes, so a name like Cache\x.cache also resolves where the separator
            // differs.
            return Path.Combine(GetPath(location), file.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Reads the object saved by <see cref="Save{T}"/>; a new object when there is none.
        /// </summary>
        public static T Load<T>(AtlasIOLocation location) where T : new()
        {
            // The file is the type's short name plus .xml, for example Settings.xml for a type
            // named Settings, matching what Save writes.
            string fileName = FullName(typeof(T).Name + ".xml", location);
            if (!File.Exists(fileName))
            {
                return new T();
            }
            using (var stream = File.OpenRead(fileName))
            {
                return AtlasSerializer.Xml.ReadObject<T>(stream);
            }
        }

        public static void Save<T>(T obj, AtlasIOLocation location)
        {
            var doc = new XmlDocument();
            // Serializes to a string and parses it into a document, so the save goes through
            // SaveWithBak like other XML files.
            doc.LoadXml(AtlasSerializer.Xml.WriteObject(obj));
            SaveWithBak(doc, typeof(T).Name + ".xml", location);
        }

        public static XmlDocument Load(string file, AtlasIOLocation location = AtlasIOLocation.AppData)
        {
            string fileName = FullName(file, location);
            if (!File.Exists(fileName))
            {
                return null;
            }
            var doc = new XmlDocument();
            doc.Load(fileName);
            return doc;
        }

        /// <summary>
        /// The file being replaced is kept as file.bak.
        /// </summary>
        public static void SaveWithBak(XmlDocument doc, string file, AtlasIOLocation location = AtlasIOLocation.AppData)
        {
            string fileName = FullName(file, location);
            // Creates the folder, including any sub folder in the name, before the copy and the
            // save.
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            if (File.Exists(fileName))
            {
                // Overwrites any earlier .bak, so only one previous version is kept.
                File.Copy(fileName, fileName + ".bak", true);
            }
            doc.Save(fileName);
        }

        /// <summary>
        /// The file name may hold wildcards, e.g. Cache\*.cache.
        /// </summary>
        public static void Delete(string file, AtlasIOLocation location = AtlasIOLocation.AppData)
        {
            string fileName = FullName(file, location);
            string directory = Path.GetDirectoryName(fileName);
            if (Directory.Exists(directory))
            {
                // The file part is used as a search pattern in the directory; a missing directory
                // deletes nothing.
                foreach (var match in Directory.GetFiles(directory, Path.GetFileName(fileName)))
                {
                    File.Delete(match);
                }
            }
        }

        public static bool FileExists(string file, AtlasIOLocation location = AtlasIOLocation.AppData)
        {
            return File.Exists(FullName(file, location));
        }

        public static AtlasFileStream OpenStream(string file, FileMode mode, FileAccess access, AtlasIOLocation location = AtlasIOLocation.AppData)
        {
            string fileName = FullName(file, location);
            // Folders are created only for write or read-write access.
            if (access != FileAccess.Read)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            }
            return new AtlasFileStream(fileName, mode, access);
        }

        public static DirectoryInfo GetDirectory(string subDirectory)
        {
            return new DirectoryInfo(FullName(subDirectory, AtlasIOLocation.AppData));
        }

        public static DirectoryInfo GetTempDirectory()
        {
            // Lies in the system temp folder, outside the three roots, and is not created here.
            return new DirectoryInfo(Path.Combine(Path.GetTempPath(), Constants.IO.PRODUCT_FOLDER_NAME));
        }
    }

    public class AtlasFileStream : FileStream
    {
        public AtlasFileStream(string path, FileMode mode, FileAccess access) : base(path, mode, access)
        {
        }
    }
}
