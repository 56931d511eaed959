/*
 * Decompresses GZip data, either file to file or in memory; InstallFileWrite uses the in-memory
 * form for compressed install contents.
 */
using System.IO;
using System.IO.Compression;

namespace RalsaZo.Atlas.ServerServiceLibrary.Resources.Compress
{
    /// <summary>
    /// GZip decompression of the installer's files.
    /// </summary>
    public static class Process
    {
        public static void DecompressFile(string source, string destination)
        {
            // The source stream is closed along with the GZip stream, and an existing destination
            // file is overwritten.
            using (var input = new GZipStream(File.OpenRead(source), CompressionMode.Decompress))
            using (var output = File.Create(destination))
            {
                input.CopyTo(output);
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
