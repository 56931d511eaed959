/*
 * Serializable report description with a version, query id, column metadata and group tree. It
 * also has helpers that build XPath expressions to find it in XML under a given namespace prefix.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.Report.Presentation
{
    [DataContract(Namespace = "http://schemas.example/JetUploader10")]
    public class ReportMetaData : IAtlasVersion
    {
        public ReportMetaData()
        {
            // Only objects built in code get the current version. Deserialization does not run the
            // constructor, so a loaded object keeps its stored Version.
            Version = AtlasVersion.Current.FullVersionWithConfig;
        }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string QueryId { get; set; }

        [DataMember]
        public List<ReportColumnMetaData> Columns { get; set; }

        [DataMember]
        public GroupMetaData Group { get; set; }

        /// <summary>
        /// The id is placed in the expression as an XPath string literal, so an id may hold quotes.
        /// </summary>
        public static string XPathSearchById(string xmlns, string id)
        {
            return $"/{xmlns}:" + nameof(ReportMetaData) + $"[{xmlns}:" + nameof(QueryId) + "=" + PresentationLayer.Office.JetUploaderProjectEntry.XPathLiteral(id) + "]";
        }

        public static string XPathRoot(string xmlns)
        {
            return $"/{xmlns}:{nameof(ReportMetaData)}";
        }
    }
}
