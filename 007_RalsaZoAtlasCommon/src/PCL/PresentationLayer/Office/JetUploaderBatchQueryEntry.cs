using System;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL.Batch;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Office
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10", IsReference = true)]
    public class JetUploaderBatchQueryEntry: IAtlasVersion
    {
        public JetUploaderBatchQueryEntry()
        {
            // Stamps the running build's version on new entries only.
            Version = AtlasVersion.Current.FullVersionWithConfig;
        }

        [DataMember]
        public string Version { get; set; }

        /// <summary>
        /// Id holds the batch title, matched by XPathSearchById.
        /// </summary>
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public BatchTask BatchTask { get; set; }

        public static string XPathRoot(string xmlns)
        {
            return "/" + xmlns + ":" + nameof(JetUploaderBatchQueryEntry);
        }

        public static string XPathSearchById(string xmlns, string batchTitle)
        {
            // A null title becomes an empty string, matching entries whose Id is empty. The value
            // is written as an XPath string literal, using concat() when it holds both quote kinds.
            return "/" + xmlns + ":" + nameof(JetUploaderBatchQueryEntry) + "[" + xmlns + ":" + nameof(Id) + "=" + JetUploaderProjectEntry.XPathLiteral(batchTitle) + "]";
        }
    }
}
