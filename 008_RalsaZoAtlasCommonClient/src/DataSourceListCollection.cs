/*
 * Groups loaded data source lists by suggestion-list title. Each title maps to a list of
 * AtlasDataSourceList objects, plus a flag that marks the default group.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.CommonClient
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class DataSourceListCollection : Dictionary<string, TableSuggestionList>
    {
    }

    public class TableSuggestionList : List<AtlasDataSourceList>
    {
        public TableSuggestionList(string title) { Title = title; }
        public string Title { get; set; }
        /// <summary>
        /// Set by AtlasIO when Title equals "Suggestions", ignoring case.
        /// </summary>
        public bool IsDefault { get; set; }
    }
}
