/*
 * Tab strip view model in which each item pairs a title with content. Choosing ActiveItem raises
 * ActiveItemChanged, asks WPF to re-query command states, and passes Update down to the active
 * item's content when that content is an IUpdateListener.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace RalsaZo.Atlas.Controls.MVM.Panes
{
	public class TabNavigation : ViewModelBase, IUpdateListener
	{
		private TabItemViewModel _activeItem;
		private bool _isSettingActiveItem;

		private readonly ObservableCollection<TabItemViewModel> _items = new ObservableCollection<TabItemViewModel>();

		public ObservableCollection<TabItemViewModel> Items
		{
			get
			{
				return _items;
			}
		}

		public TabItemViewModel ActiveItem
		{
			get
			{
				return _activeItem;
			}
			set
			{
				// An assignment made while a change is still being handled, such as from an
				// ActiveItemChanged handler or an Update call, is ignored.
				if (_isSettingActiveItem)
				{
					return;
				}
				_isSettingActiveItem = true;
				try
				{
					// Set returns false for the same item, so reselecting the active tab raises
					// nothing and updates nothing.
					if (Set(() => ActiveItem, ref _activeItem, value))
					{
						ActiveItemChanged?.Invoke(this, new EventArgs());
						// Makes WPF re-evaluate CanExecute for commands that depend on the active
						// tab.
						CommandManager.InvalidateRequerySuggested();
						Update();
					}
				}
				finally
				{
					_isSettingActiveItem = false;
				}
			}
		}

		/// <summary>
		/// Provides implementation for external object to be updated explicitly.
		/// </summary>
		public void Update()
		{
			if (ActiveItem != null)
			{
				ActiveItem.Update();
			}
		}

		public void Clear()
		{
			Items.Clear();
			// Goes through the setter, so clearing raises ActiveItemChanged once when a tab was
			// active.
			ActiveItem = null;
		}

		public event EventHandler ActiveItemChanged;
		public TabItemViewModel AddItem(string title, object content)
		{
			// The item keeps this navigation as its owner, and adding an item does not change
			// ActiveItem.
			var item = new TabItemViewModel(this) { Title = title, Content = content };
			Items.Add(item);
			return item;
		}

		public TabItemViewModel FindByContent(object content)
		{
			// Compares each item's content with Equals and returns the first match, or null when
			// none matches.
			return Items.FirstOrDefault(item => item.Content.Equals(content));
		}
	}
	public class TabItemViewModel : ViewModelBase, IUpdateListener
	{
		private string _title;
		private object _content;
		private readonly TabNavigation _navigation;
		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				Set(() => Title, ref _title, value);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TabItemViewModel"/> class.
		/// </summary>
		/// <param name="navigation">Navigation object this <see cref="TabItemViewModel"/> object belongs to. </param>
		public TabItemViewModel(TabNavigation navigation)
		{
			_navigation = navigation;
		}
		public object Content
		{
			get
			{
				return _content;
			}
			set
			{
				Set(() => Content, ref _content, value);
			}
		}

		public TabNavigation Navigation
		{
			get
			{
				return _navigation;
			}
		}

		/// <summary>
		/// Provides implementation for external object to be updated explicitly. 
		/// </summary>
		/// <remarks>
		/// Updatable <see cref="Content"/> should implement <see cref="IUpdateListener"/>.
		/// </remarks>
		public void Update()
		{
			if (Content is IUpdateListener updatable)
			{
				updatable.Update();
			}
		}
	}
}
