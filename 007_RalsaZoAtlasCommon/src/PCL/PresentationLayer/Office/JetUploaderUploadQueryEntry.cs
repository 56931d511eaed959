/*
 * Serializable entry pairing an upload query with its query details, stamped with the current full
 * version when constructed. Static helpers build XPath expressions that find such entries under a
 * namespace prefix.
 */
namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Office
{
	using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
	using global::System.Collections.Generic;
	using global::System.Collections.Specialized;
	using RalsaZo.Atlas.Common.PCL.PresentationLayer;
	using global::System.Runtime.Serialization;

	[DataContract(Namespace = XmlNamespaces.JetUploader10, IsReference = true)]
    public class JetUploaderUploadQueryEntry : IAtlasVersion
    {
		
		public JetUploaderUploadQueryEntry()
		{
			Version = AtlasVersion.Current.FullVersionWithConfig;
		}

		[DataMember]
		public string Version { get; set; }

		[DataMember]
		public QueryDetails QueryDetails { get; set; }

		[DataMember]
		public UploadQuery UploadQuery { get; set; }

		public static string XPathRoot(string xmlns)
		{
			// With prefix "a" this gives "/a:JetUploaderUploadQueryEntry".
			return "/" + xmlns + ":JetUploaderUploadQueryEntry";
		}

		/// <summary>
		/// The id is spliced into the XPath as a string literal, so an id may hold quotes.
		/// </summary>
		public static string XPathSearchById(string xmlns, string id)
		{
			// Matches the root element whose QueryDetails/Id child equals the quoted id, with all
			// names under the same prefix.
			return "/" + xmlns + ":JetUploaderUploadQueryEntry[" + xmlns + ":QueryDetails/" + xmlns + ":Id=" + JetUploaderProjectEntry.XPathLiteral(id) + "]";
		}
    }
}
