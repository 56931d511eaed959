/*
 * Puts directory and file operations behind an interface so code can depend on IFileSystem instead
 * of the static System.IO classes. FileSystem forwards each call directly to Directory or File and
 * holds no state, so the shared Instance can be reused anywhere.
 */
using System.IO;

namespace RalsaZo.Atlas.Common.Interfaces
{
    public interface IFileSystem
    {
        bool DirectoryExists(string path);

        string[] GetFiles(string path, string searchPattern, SearchOption searchOptions);
        /// <summary>
        /// File.Exists resolves a relative path against the process's current directory, which
        /// GetCurrentDirectory reports.
        /// </summary>
        bool FileExists(string relativePath);
        void CreateDirectory(string path);
        void FileDelete(string path);
        void DirectoryDelete(string path, bool recursive);
        string GetCurrentDirectory();
    }

    public class FileSystem : IFileSystem
    {
        public static readonly FileSystem Instance = new FileSystem();

        public bool DirectoryExists(string path) => Directory.Exists(path);

        public string[] GetFiles(string path, string searchPattern, SearchOption searchOptions) =>
            Directory.GetFiles(path, searchPattern, searchOptions);

        public bool FileExists(string path) => File.Exists(path);

        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public void FileDelete(string path) => File.Delete(path);

        /// <summary>
        /// With recursive false, Directory.Delete throws on a directory that still has contents.
        /// </summary>
        public void DirectoryDelete(string path, bool recursive) => Directory.Delete(path, recursive);

        public string GetCurrentDirectory() => Directory.GetCurrentDirectory();
    }
}
