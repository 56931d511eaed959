using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared
{
    /// <summary>
    /// One backup set of the management service's files (see Constants.File), listed by
    /// GetArchiveFiles and passed to BackupFileSet and RestoreFileSet.
    /// </summary>
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class ArchiveFileSet
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime Created { get; set; }

        [DataMember]
        public List<string> Files { get; set; } = new List<string>();
    }
}
