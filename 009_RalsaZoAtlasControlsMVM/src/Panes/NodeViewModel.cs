/*
 * Tree node view model that keeps each added child's Parent pointing at its owner and exposes
 * bindable expanded, selected and label state, plus a depth-first walk over a forest of nodes.
 */
using GalaSoft.MvvmLight;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Panes
{
	public class NodeViewModel : ViewModelBase
	{
		private bool _isExpanded;
		private bool _isSelected;
		private string _label;

		private readonly ObservableCollection<NodeViewModel> _children = new ObservableCollection<NodeViewModel>();

		public NodeViewModel()
		{
			// Only added items get Parent set, so removed children keep their old Parent.
			Children.CollectionChanged += (sender, e) =>
			{
				if (e.NewItems != null)
				{
					foreach (var child in e.NewItems.OfType<NodeViewModel>())
					{
						child.Parent = this;
					}
				}
			};
		}

		public ObservableCollection<NodeViewModel> Children
		{
			get
			{
				return _children;
			}
		}
		public NodeViewModel Parent { get; set; }

		public bool IsExpanded
		{
			get
			{
				return _isExpanded;
			}
			set
			{
				Set(() => IsExpanded, ref _isExpanded, value);
			}
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				// Notifies on every assignment, even when the value is unchanged.
				_isSelected = value;
				RaisePropertyChanged(() => IsSelected);
			}
		}
		/// <summary>
		/// Lazy pre-order walk: roots A (child B, grandchild C) and D yield A, B, C, D.
		/// </summary>
		public static IEnumerable<NodeViewModel> EnumerateNodes(IEnumerable<NodeViewModel> list)
		{
			foreach (var node in list)
			{
				yield return node;
				foreach (var c in EnumerateNodes(node.Children))
				{
					yield return c;
				}
			}
		}


		public string Label
		{
			get
			{
				return _label;
			}
			set
			{
				Set(() => Label, ref _label, value);
			}
		}
	}
}
