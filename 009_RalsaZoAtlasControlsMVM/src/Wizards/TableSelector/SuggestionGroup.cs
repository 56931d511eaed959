/*
 * One saved suggestion list (a folder of table lists, one per connection) as the table picker shows it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.TableSelector
{
    public class SuggestionGroup : ViewModelBase
    {
        public SuggestionGroup(TableSuggestionList suggestion)
        {
            Suggestion = suggestion;
            ConnectionList = new ObservableCollection<DataSourceListNode>(
                suggestion.Select(list => new DataSourceListNode(suggestion, list)));
        }

        public TableSuggestionList Suggestion { get; }

        /// <summary>
        /// Kept on the suggestion list, because its lists are saved under this title.
        /// </summary>
        public string Title
        {
            get { return Suggestion.Title; }
            set { Suggestion.Title = value; }
        }

        public ObservableCollection<DataSourceListNode> ConnectionList { get; }

        /// <summary>
        /// The list kept for the connection (name compared ignoring case), or null.
        /// </summary>
        public DataSourceListNode GetConnectionTables(string connectionName)
        {
            return ConnectionList.FirstOrDefault(node =>
                string.Equals(node.List.Connection, connectionName, StringComparison.InvariantCultureIgnoreCase));
        }

        public DataSourceListNode AddConnectionTableList(string connectionName, DataPlatform platform)
        {
            var list = new AtlasDataSourceList(connectionName, platform);
            Suggestion.Add(list);
            var node = new DataSourceListNode(Suggestion, list);
            ConnectionList.Add(node);
            return node;
        }
    }
}
