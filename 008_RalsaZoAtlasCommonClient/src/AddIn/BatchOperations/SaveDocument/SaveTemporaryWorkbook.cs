/*
 * Builds paths for saving a document to a temporary location. Each public call creates a new
 * subfolder, named Save_ plus a random hex token, under the directory from
 * AtlasFile.GetTempDirectory. GetUniqueFilename names the file with another random token.
 * GetSameFilename keeps the base name of the file, or else of the document. Only the folder is
 * created here; the caller writes the file and cleans up both.
 */
using RalsaZo.Atlas.Common;
using System;
using System.IO;

namespace RalsaZo.Atlas.CommonClient.AddIn.BatchOperations.SaveDocument
{
    public class SaveTemporaryWorkbook
    {
        private static void CreateTemporaryFilePath(string documentName, string filename,
            bool uniqueName, out string tempFilename,
            out DirectoryInfo tempDirectory)
        {
            tempDirectory = CreateTemporaryDirectory();
            
            // by default if this is zero we don't have any extension
            string extension = Path.GetExtension(filename);

            // The extension comes only from filename, so "report" or an empty name ends in .xlsx
            // even when documentName has another extension.
            if (string.IsNullOrEmpty(extension))
            {
                extension = ".xlsx";
            }

            string hash = GetHash();
            string name;
            
            if (uniqueName)
            {
                name = hash + extension;
            }
            else
            {
                string nameWithoutExtension = Path.GetFileNameWithoutExtension(filename);

                // if we don't have one, we get it from the given 'documentName'
                if (string.IsNullOrEmpty(nameWithoutExtension))
                {
                    // Example: filename "" and documentName "Sales.xlsm" give "Sales.xlsx",
                    // because the extension was already taken from filename.
                    nameWithoutExtension = Path.GetFileNameWithoutExtension(documentName);
                }

                if (string.IsNullOrEmpty(nameWithoutExtension))
                {
                    nameWithoutExtension = "Untitled";
                }

                name = nameWithoutExtension + extension;
            }

            string uniqueFilename = name;

            tempFilename = Path.Combine(tempDirectory.FullName, uniqueFilename);
        }

        public static void GetUniqueFilename(string filename,
            out string tempFilename, out DirectoryInfo tempDirectory)
        {
            // An empty document name does no harm here, because the unique-name branch never reads
            // it.
            CreateTemporaryFilePath(documentName: "", filename: filename,
                uniqueName: true, tempFilename: out tempFilename,
                tempDirectory: out tempDirectory);
        }

        public static void GetSameFilename(string documentName, string filename, out string tempFilename,
            out string tempDirectory)
        {
            CreateTemporaryFilePath(documentName, filename, false, out tempFilename,
                out DirectoryInfo tempDirectoryInfo);
            
            // Callers of this overload get the folder as a path string rather than a
            // DirectoryInfo.
            tempDirectory = tempDirectoryInfo.FullName;
        }
        
        private static DirectoryInfo CreateTemporaryDirectory()
        {
            // get the user's temporary folder
            string hash1 = GetHash();

            var directoryInfo = AtlasFile.GetTempDirectory();
            directoryInfo = directoryInfo.CreateSubdirectory( "Save_" + hash1);

            if (directoryInfo.Exists == false)
            {
                directoryInfo.Create();
            }

            return directoryInfo;
        }

        private static string GetHash()
        {
            // Hex form of a 32-bit hash: one to eight lowercase digits, with negative values
            // printed in two's-complement form.
            return Guid.NewGuid().ToString().GetHashCode().ToString("x");
        }
    }
}
