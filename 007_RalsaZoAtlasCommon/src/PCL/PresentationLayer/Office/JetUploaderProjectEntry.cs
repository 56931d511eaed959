/*
 * Pairs a Project with its ProjectDetails in one serializable entry, and builds XPath strings for
 * finding such entries in stored XML. After deserialization the entry makes Details.Id and
 * Project.Name agree, so either can serve as the key. XPathLiteral is also used by the batch and
 * query entry classes. The class is marked IsReference, so the serializer writes each shared
 * object once and refers back to it.
 */
using System;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Projects;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Office
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10", IsReference = true)]
    public class JetUploaderProjectEntry: IAtlasVersion
    {
        public JetUploaderProjectEntry()
        {
            Version = AtlasVersion.Current.FullVersionWithConfig;
        }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public ProjectDetails Details { get; set; }

        [DataMember]
        public Project Project { get; set; }

        /// <summary>
        /// Example: xmlns "j" and id "P1" give /j:JetUploaderProjectEntry[j:Details/j:Id="P1"].
        /// </summary>
        public static string XPathSearchById(string xmlns, string id)
        {
            // Matches on the nested Details/Id element; the id is inserted as an XPath literal.
            return "/" + xmlns + ":" + nameof(JetUploaderProjectEntry) + "[" + xmlns + ":" + nameof(Details) + "/" + xmlns + ":" + nameof(Details.Id) + "=" + XPathLiteral(id) + "]";
        }

        /// <summary>
        /// Writes a value as an XPath string literal (null as empty), using concat() when it holds
        /// both quote kinds.
        /// </summary>
        internal static string XPathLiteral(string value)
        {
            value = value ?? string.Empty;
            if (!value.Contains("\"")) return "\"" + value + "\"";
            if (!value.Contains("'")) return "'" + value + "'";
            // Example: a"b'c becomes concat("a", '"', "b'c"). Each double quote splits the text
            // and is added back as a single-quoted piece.
            return "concat(\"" + value.Replace("\"", "\", '\"', \"") + "\")";
        }

        public static string XPathRoot(string xmlns)
        {
            return "/" + xmlns + ":" + nameof(JetUploaderProjectEntry);
        }

        public static string XPathDetails(string xmlns)
        {
            return "/" + xmlns + ":" + nameof(JetUploaderProjectEntry) + "/" + xmlns + ":" + nameof(Details);
        }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            // Runs after deserialization. A non-blank Details.Id wins; otherwise Project.Name is
            // used, and the winner is written to both. Example: Id " " and Name "Sales" both
            // become "Sales". If either object is missing, nothing changes.
            if (Project != null && Details != null)
            {
                var id = (!string.IsNullOrWhiteSpace(Details.Id))
                    ? Details.Id
                    : Project.Name;

                Project.Name = Details.Id = id;
            }
        }
    }

    /// <summary>
    /// Serialized under the contract name Details without reference tracking. GetDetails copies its
    /// two values into a new ProjectDetails.
    /// </summary>
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10", IsReference = false, Name = "Details")]
    public class ProjectDetailsMeta
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public bool? IsFormulaDrillDown { get; set; }

        public ProjectDetails GetDetails()
        {
            return new ProjectDetails {Id = Id, IsFormulaDrillDown = IsFormulaDrillDown};
        }
    }
}
