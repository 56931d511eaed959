/*
 * Groups file and directory existence checks, pattern-based file listing, creation, deletion and
 * current-directory lookup into one interface.
 */
using System.IO;

namespace RalsaZo.Atlas.Common.Interfaces
{
    public interface IFileSystem
    {
        bool DirectoryExists(string path);

        string[] GetFiles(string path, string searchPattern, SearchOption searchOptions);
        
        bool FileExists(string path);

        void CreateDirectory(string path);

        void FileDelete(string path);

        void DirectoryDelete(string path, bool recursive);

        string GetCurrentDirectory();
    }
}
