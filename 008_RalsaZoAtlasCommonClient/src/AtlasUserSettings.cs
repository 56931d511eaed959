/*
 * Holds the per-user client settings that AtlasIO saves and loads as one serialized object. It
 * covers drill-down and display flags, the last used workspace and suggestion list, recent data
 * source files, and Excel defaults.
 */
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;

namespace RalsaZo.Atlas.CommonClient
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class AtlasUserSettings
    {
        /// <summary>
        /// Nullable so that a missing value in the file can be told apart from false. A new
        /// instance starts as true.
        /// </summary>
        [DataMember]
        public bool? IsDefaultDrillDownEnabled { get; set; } = true;

        private ExcelUserSettings _excel;

        public AtlasUserSettings()
        {
        }

        private AtlasUserDataSource _userDataSource = new AtlasUserDataSource();

        [DataMember]
        public AtlasUserDataSource DataSource
        {
            // Never returns null. A null from the setter or from deserialization is replaced with
            // an empty AtlasUserDataSource when first read.
            get { return _userDataSource ?? (_userDataSource = new AtlasUserDataSource()); }
            set { _userDataSource = value; }
        }

        [DataMember]
        public string LastActiveWorkspaceTitle { get; set; }

        [DataMember]
        public string LastUsedSuggestionList { get; set; }

        [DataMember]
        public bool IsTabletSupported { get; set; }

        [DataMember]
        public bool IsShowSystemNames { get; set; }

        [DataMember]
        public ExcelUserSettings Excel
        {
            // Like DataSource, this creates an ExcelUserSettings on first access if none is set.
            get { return _excel ?? (_excel = new ExcelUserSettings()); }
            set { _excel = value; }
        }
    }
}
