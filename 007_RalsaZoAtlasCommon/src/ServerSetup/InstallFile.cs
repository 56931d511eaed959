namespace RalsaZo.Atlas.ServerServiceLibrary.Resources
{
    /// <summary>
    /// A file an installer writes into the service folder, or into its SubFolder when one is given.
    /// </summary>
    public class InstallFile
    {
        public InstallFile(string filename, InstallFileContent content, string subFolder)
        {
            Filename = filename;
            Content = content;
            SubFolder = subFolder;
        }

        public string Filename { get; }

        public InstallFileContent Content { get; }

        public string SubFolder { get; }
    }

    /// <summary>
    /// The bytes of an install file; compressed ones are GZip data, decompressed when written.
    /// </summary>
    public class InstallFileContent
    {
        public InstallFileContent(byte[] data, bool compressed)
        {
            Data = data;
            Compressed = compressed;
        }

        public byte[] Data { get; }

        public bool Compressed { get; }
    }
}
