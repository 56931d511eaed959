/*
 * Keeps, for each connection name, a most-recent-first list of data source list file paths, capped
 * at ten entries. Reading a connection's list creates and stores an empty list for it. That list
 * is the same instance that AddDataSourceListFilename then edits in place, and the map is
 * serialized with the user settings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.Query;
using RalsaZo.Atlas.Common;

namespace RalsaZo.Atlas.CommonClient
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class AtlasUserDataSource
    {
        /// <summary>
        /// The max number of previously used settings to store for a setting.
        /// </summary>
        public int MaxLastUsedSettings { get { return 10; } }

        /// <summary>
        /// The key is the connection name. Each value is a list of full file paths, newest first.
        /// </summary>
        [DataMember]
        private Dictionary<string, List<string>> _dataSourceListFilenames = new Dictionary<string, List<string>>();

        /// <summary>
        /// Recreates the map when it is null, as can happen when the object is materialized without
        /// running field initializers.
        /// </summary>
        private Dictionary<string, List<string>> DataSourceListFilenames
        {
            get { return _dataSourceListFilenames ?? (_dataSourceListFilenames = new Dictionary<string, List<string>>()); }
        }

        ///Finds the filenames saved for the input connection.
        public List<string> GetDataSourceListFilenames(string connectionName)
        {
            // A null connection name is treated as empty. An empty name gets a fresh list that is
            // never stored, so edits to it are lost.
            string connName = connectionName ?? String.Empty;

            if (!String.IsNullOrEmpty(connName) && !DataSourceListFilenames.ContainsKey(connName))
            {
                DataSourceListFilenames[connName] = new List<string>();
            }

            if (String.IsNullOrEmpty(connName))
            {
                return new List<string>();
            }

            return DataSourceListFilenames[connName];
        }

        ///Adds or replaces the last filename for this connection name.
        public void AddDataSourceListFilename(string connectionName, string fullFileName)
        {
            // For example, with ten stored paths, adding a new one puts it at index 0, making
            // eleven. RemoveRange(10, 1) then drops the oldest. Adding a path already in the list
            // only moves it to the front.
            List<string> lastUsedFileNames = GetDataSourceListFilenames(connectionName);
            lastUsedFileNames.Remove(fullFileName);
            lastUsedFileNames.Insert(0, fullFileName);
            if (lastUsedFileNames.Count > MaxLastUsedSettings)
            {
                lastUsedFileNames.RemoveRange(MaxLastUsedSettings, lastUsedFileNames.Count - MaxLastUsedSettings);
            }
        }
    }
}
