/*
 * Holds a named set of data source entries for one connection and data platform, and is saved to
 * and loaded from its own file. The file path is kept in FileName, but only Connection,
 * DataPlatform and DataSources are marked for serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.CommonClient
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class AtlasDataSourceList
    {
        public AtlasDataSourceList(string connection, DataPlatform platform)
        {
            Connection = connection;
            DataPlatform = platform;
        }

        public string FileName { get; set; }

        [DataMember]
        public string Connection { get; set; }

        [DataMember]
        public DataPlatform DataPlatform { get; set; }

        [DataMember]
        public List<DataSourceEntry> DataSources
        {
            // If the backing field is null, for example when the object was built without running
            // its field initializers, the getter puts a new empty list in its place.
            get { return _dataSources ?? (_dataSources = new List<DataSourceEntry>()); }
        }

        private List<DataSourceEntry> _dataSources = new List<DataSourceEntry>();

        public DataSourceEntry GetDataSourceEntry(string dataSourceName)
        {
            // A null name on either side counts as an empty string, so a null query matches
            // entries with a null or empty Name. The comparison is case-sensitive and ordinal.
            // Returns the first match, or null if none.
            return DataSources.Find(ds => (ds.Name ?? string.Empty).Equals(dataSourceName ?? String.Empty));
        }

        public void AddEntry(DataSourceEntry entry)
        {
            // Overwrites any DateAdded the caller set with the current local time.
            entry.DateAdded = DateTime.Now;
            DataSources.Add(entry);
        }
    }
}
