/*
 * Tree node for the query preview, holding a label and its child nodes. Children are copied in
 * from the constructor, and the params overload lets callers list them inline. The child
 * collection is observable, so later additions reach bound views.
 */
using GalaSoft.MvvmLight;
using System.Collections.Generic;

using System.Collections.ObjectModel;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Wizards
{
	public class Node : ViewModelBase
	{
		public string Label { get; set; }

		public ObservableCollection<Node> Items
		{
			get { return _items; }
		}

		private readonly ObservableCollection<Node> _items = new ObservableCollection<Node>();

		public Node(string label, IEnumerable<Node> nodes)
		{
			Label = label;
			Items.AddRange(nodes);
		}

		public Node(string label, params Node[] nodes) : this(label, nodes.AsEnumerable())
		{ }
	}
}
