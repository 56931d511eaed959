/*
 * Builds a fixed preview tree of a client query once, at construction. The root "Query" node holds
 * the output fields and one subtree per server query, and each subtree lists that query's fields
 * and tables. Later changes to the query are not reflected.
 */
using System.Collections.ObjectModel;
using System.Linq;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;

namespace RalsaZo.Atlas.Controls.MVM.Wizards
{
    public class QueryPreviewViewModel
    {
		private readonly ObservableCollection<Node> _items = new ObservableCollection<Node>();

		public QueryPreviewViewModel(ClientQueryVM queryVm)
        {
            var root = new Node("Query", 
				new Node("Output Fields",queryVm.OutputFields.Select(CreateFieldNode)),
                new Node("Server Queries", queryVm.ServerQueryVms.Select(CreateQueryNode)));
            Items.Add(root);
        }

        public ObservableCollection<Node> Items => _items;

        private Node CreateQueryNode(ServerQueryVM serverQueryMv)
        {
			var fieldsRoot = new Node("Fields", serverQueryMv.SelectedFields.Select(CreateFieldNode));
            var dataSources = new Node("Tables", serverQueryMv.DataSources.Select(CreateTableNode));
            
            var serverQueryRoot = new Node("Server Query", fieldsRoot, dataSources);
            return serverQueryRoot;
        }

        /// <summary>
        /// Empty groups are left out: a table with fields but no filters gets only a "Fields"
        /// child, and a table with neither becomes a leaf.
        /// </summary>
        private Node CreateTableNode(NewDataSource ds)
        {
            var tableRoot = new Node(ds.Name, new[]
			{
				ds.Fields.Any() ? new Node("Fields", ds.Fields.Select(CreateFieldNode)) : null,
				ds.Filters.Any() ? new Node("Filters", ds.Filters.Select(CreateFilterNode)) : null				
            }.Where(node => node != null));
            return tableRoot;
        }

        /// <summary>
        /// The label joins name and criteria, e.g. "Status: Open".
        /// </summary>
        private Node CreateFilterNode(NewFilter filter)
        {
            return new Node($"{filter.Name}: {filter.Criteria}");
        }

        private Node CreateFieldNode(IOutputField field)
        {
            return new Node(field.Name);
        }
    }
}
