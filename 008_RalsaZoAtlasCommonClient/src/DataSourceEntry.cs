/*
 * Describes one data source in a saved list by name, label, type text and id. It lazily converts
 * these into a query DataSource object.
 */
using System;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.CommonClient
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class DataSourceEntry
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// Nullable so that older files without this member still deserialize. AtlasIO fills
        /// missing values with the load time.
        /// </summary>
        [DataMember]
        public DateTime? DateAdded { get; set; }

        public DataSourceEntry()
        {
        }

        public DataSourceEntry(string name, string label, string type, int id)
        {
            Name = name;
            Label = label;
            Type = type;
            Id = id;
        }

        private RalsaZo.Atlas.Common.PCL.Query.DataSource _dataSource;

        public RalsaZo.Atlas.Common.PCL.Query.DataSource Datasource
        {
            // Built once and cached. Later changes to Type, Name, Label or Id do not reach it.
            // Enum.Parse is case-sensitive here: it throws ArgumentNullException for a null Type
            // and ArgumentException for text that matches no DataSourceType member.
            get { return _dataSource ?? (_dataSource = RalsaZo.Atlas.Common.PCL.Query.DataSource.Create((DataSourceType)Enum.Parse(typeof(DataSourceType), Type),Name,Label,Id)); }
        }
    }
}
