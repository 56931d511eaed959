/*
 * Pairs QueryDetails with a ClientQuery in one serializable entry, and builds XPath strings for
 * locating such entries by the id held in QueryDetails.
 */
using System;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Office
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10", IsReference = true)]
    public class JetUploaderQueryEntry: IAtlasVersion
    {
        /// <summary>
        /// Only this factory stamps Version with the current version; the implicit constructor
        /// leaves Version null.
        /// </summary>
        public static JetUploaderQueryEntry Create(QueryDetails details, Query.ClientQuery query)
        {
            return new JetUploaderQueryEntry {Version = AtlasVersion.Current.FullVersionWithConfig, QueryDetails = details, Query = query};
        }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public QueryDetails QueryDetails { get; set; }

        [DataMember]
        public Query.ClientQuery Query { get; set; }

        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
        }

        /// <summary>
        /// Example: xmlns "j" and id "Q7" give /j:JetUploaderQueryEntry[j:QueryDetails/j:Id="Q7"].
        /// </summary>
        public static string XPathSearchById(string xmlns, string id)
        {
            // Matches on QueryDetails/Id; the id is inserted as an XPath literal.
            return "/" + xmlns + ":" + nameof(JetUploaderQueryEntry) + "[" + xmlns + ":" + nameof(QueryDetails) + "/" + xmlns + ":" + nameof(QueryDetails.Id) + "=" + JetUploaderProjectEntry.XPathLiteral(id) + "]";
        }

        public static string XPathRoot(string xmlns)
        {
            return "/" + xmlns + ":" + nameof(JetUploaderQueryEntry);
        }

        /// <summary>
        /// Selects the QueryDetails child of the root entry, for example
        /// /j:JetUploaderQueryEntry/j:QueryDetails when xmlns is "j".
        /// </summary>
        public static string XPathQueryDetails(string xmlns)
        {
            return "/" + xmlns + ":" + nameof(JetUploaderQueryEntry) + "/" + xmlns + ":" + nameof(QueryDetails);
        }
    }
}
