/*
 * On disposal, deletes the given file and, when a directory name was supplied, that directory with
 * all its contents. Items that no longer exist are skipped.
 */
using RalsaZo.Atlas.Common.Interfaces;
using System;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchOperations
{
    public class TemporaryFileCleanupScope : IDisposable
    {
        private IFileSystem FileIO { get; } = FileSystem.Instance;

        public TemporaryFileCleanupScope(string filename, string directoryName)
        {
            Filename = filename;
            DirectoryName = directoryName;
        }

        private string Filename { get; }
        private string DirectoryName { get; }

        public void Dispose()
        {
            if (FileIO.FileExists(Filename))
            {
                FileIO.FileDelete(Filename);
            }

            // A null directory name means only the file is removed.
            if (DirectoryName != null && FileIO.DirectoryExists(DirectoryName))
            {
                FileIO.DirectoryDelete(DirectoryName, true);
            }
        }
    }
}
