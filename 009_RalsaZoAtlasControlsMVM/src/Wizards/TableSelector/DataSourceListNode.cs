/*
 * The tables one suggestion list keeps for one connection: the saved entries (List) and their rows
 * (TableNodes), changed together so that they stay in the same order.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.CommonClient;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.TableSelector
{
    public class DataSourceListNode
    {
        public DataSourceListNode(TableSuggestionList suggestion, AtlasDataSourceList list)
        {
            Suggestion = suggestion;
            List = list;
        }

        public TableSuggestionList Suggestion { get; }

        public AtlasDataSourceList List { get; }

        public ObservableCollection<TableNodeViewModel> TableNodes { get; } = new ObservableCollection<TableNodeViewModel>();

        /// <summary>
        /// Rebuilds the rows from the saved entries; a table the connection no longer has gets a
        /// disabled row under its saved name.
        /// </summary>
        public void UpdateNodes(DataSourceBuilderViewModel owner, string connectionName, IAtlasController atlas)
        {
            TableNodes.Clear();
            foreach (var entry in List.DataSources)
            {
                Entity entity;
                try
                {
                    entity = atlas.EntityByName(connectionName, entry.Name);
                }
                catch
                {
                    entity = null;
                }

                var node = new TableNodeViewModel(owner, entity) { Name = entry.Name, IsEnabled = entity != null };
                if (!string.IsNullOrWhiteSpace(entry.Label)) node.Label = entry.Label;
                TableNodes.Add(node);
            }
        }

        /// <summary>
        /// Appends a row and, for a known entity, its saved entry.
        /// </summary>
        public TableNodeViewModel AddEntity(DataSourceBuilderViewModel owner, Entity entity)
        {
            var node = new TableNodeViewModel(owner, entity);
            if (entity != null)
                List.AddEntry(new DataSourceEntry(entity.GetName(), entity.GetLabel(), entity.DsType.ToString(), -1));
            TableNodes.Add(node);
            return node;
        }

        public bool ContainsTableNode(string tableName)
        {
            return TableNodes.Any(node => IsName(node.Name, tableName));
        }

        public void RemoveTable(string tableName)
        {
            foreach (var node in TableNodes.Where(node => IsName(node.Name, tableName)).ToList())
                TableNodes.Remove(node);
            List.DataSources.RemoveAll(entry => IsName(entry.Name, tableName));
        }

        public void Move(int from, int to)
        {
            TableNodes.Move(from, to);
            List.DataSources.Move(from, to);
        }

        private static bool IsName(string name, string tableName)
        {
            return string.Equals(name, tableName, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
