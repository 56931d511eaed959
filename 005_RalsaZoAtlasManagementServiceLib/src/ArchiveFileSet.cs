using System.Runtime.Serialization;

namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared
{
    /// <summary>
    /// One backup set of the management service's files, listed by GetArchiveFiles and passed to
    /// BackupFileSet and RestoreFileSet; nothing here reads its contents.
    /// </summary>
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class ArchiveFileSet
    {
    }
}
