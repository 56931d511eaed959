/*
 * Provides attached properties and helpers for WPF controls: slots for templates and extra content
 * that control styles can read, scrolling a ListBox to a bound item, and keeping a bindable IList
 * in step with the SelectedItems of a ListBox or MultiSelector. For the selection sync, assigning
 * the list property creates one handler per control, stores it in a second attached property so it
 * stays referenced, and subscribes it to both the control's SelectionChanged and the list's
 * CollectionChanged. Each direction rebuilds the whole target from the source, and a flag in the
 * handler stops one copy from triggering the other.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace RalsaZo.Atlas.CommonClient.Common.AttachedProperties
{
    public static class ViewExt
	{
		/// <summary>
		/// Changing the template marks the element and its parent for re-measure, re-arrange and
		/// re-render, so a template swap shows up in layout at once.
		/// </summary>
		public static readonly DependencyProperty SelectionBoxItemTemplateProperty =
			DependencyProperty.RegisterAttached("SelectionBoxItemTemplate", typeof(DataTemplate),
				typeof(ViewExt), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure
				| FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsParentMeasure
				| FrameworkPropertyMetadataOptions.AffectsParentArrange | FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty ComboBoxBottomContentProperty =
			DependencyProperty.RegisterAttached("ComboBoxBottomContent", typeof(object),
				typeof(ViewExt), new PropertyMetadata());

		/// <summary>
		/// Defaults to Visible, so the arrow shows unless a value is set.
		/// </summary>
		public static readonly DependencyProperty ComboBoxArrowVisibilityProperty =
			DependencyProperty.RegisterAttached("ComboBoxArrowVisibility", typeof(Visibility),
				typeof(ViewExt), new PropertyMetadata(Visibility.Visible));

		/// <summary>
		/// Its change callback wires up the sync for ListBox targets. Any IList can be bound, but
		/// only a list that also implements INotifyCollectionChanged pushes its own later changes
		/// back into the view; a plain IList only receives the view's selection.
		/// </summary>
		public static readonly DependencyProperty SelectedItemsListProperty =
			DependencyProperty.RegisterAttached("SelectedItemsList", typeof(IList),
				typeof(ViewExt), new PropertyMetadata(OnSelectedItemsListChanged));

		/// <summary>
		/// To preserve strong reference to collection event handler
		/// </summary>
		public static readonly DependencyProperty CollectionEventHandlerProperty =
			DependencyProperty.RegisterAttached("CollectionEventHandler", typeof(CollectionEventHandler),
				typeof(ViewExt), new PropertyMetadata(null));

		/// <summary>
		/// Same sync as SelectedItemsList but for MultiSelector controls such as DataGrid, with its
		/// own handler type and storage property, so each kind of control is wired independently.
		/// </summary>
		public static readonly DependencyProperty SelectedItemsMultiSelectorProperty =
			DependencyProperty.RegisterAttached("SelectedItemsMultiSelector", typeof(IList),
				typeof(ViewExt), new PropertyMetadata(OnSelectedItemsMultiSelectorChanged));

		/// <summary>
		/// To preserve strong reference to collection event handler
		/// </summary>
		public static readonly DependencyProperty MultiSelectorCollectionEventHandlerProperty =
			DependencyProperty.RegisterAttached("MultiSelectorCollectionEventHandler", typeof(MultiSelectorCollectionEventHandler),
				typeof(ViewExt), new PropertyMetadata(null));

		/// <summary>
		/// Each change to a non-null value scrolls a ListBox to that item; since only a change
		/// raises the callback, setting the same item again does not scroll.
		/// </summary>
		public static readonly DependencyProperty ScrollToSelectionProperty =
			DependencyProperty.RegisterAttached("ScrollToSelection", typeof(object),
				typeof(ViewExt), new PropertyMetadata(OnScrollToSelectionChanged));

		public static readonly DependencyProperty MenuItemGlyphContentProperty =
			DependencyProperty.RegisterAttached("MenuItemGlyphContent", typeof(object),
				typeof(ViewExt), new PropertyMetadata());

		public static readonly DependencyProperty FooterContentProperty = 
			DependencyProperty.RegisterAttached("FooterContent", typeof(object), 
				typeof(ViewExt), new PropertyMetadata());

		public static DataTemplate GetSelectionBoxItemTemplate(DependencyObject obj)
		{
			return (DataTemplate)obj.GetValue(SelectionBoxItemTemplateProperty);
		}

		public static void SetSelectionBoxItemTemplate(DependencyObject obj, DataTemplate value)
		{
			obj.SetValue(SelectionBoxItemTemplateProperty, value);
		}

		public static object GetComboBoxBottomContent(DependencyObject obj)
		{
			return (object)obj.GetValue(ComboBoxBottomContentProperty);
		}

		public static void SetComboBoxBottomContent(DependencyObject obj, object value)
		{
			obj.SetValue(ComboBoxBottomContentProperty, value);
		}

		public static Visibility GetComboBoxArrowVisibility(DependencyObject obj)
		{
			return (Visibility)obj.GetValue(ComboBoxArrowVisibilityProperty);
		}

		public static void SetComboBoxArrowVisibility(DependencyObject obj, Visibility value)
		{
			obj.SetValue(ComboBoxArrowVisibilityProperty, value);
		}

		public static IList GetSelectedItemsList(DependencyObject obj)
		{
			return (IList)obj.GetValue(SelectedItemsListProperty);
		}

		public static void SetSelectedItemsList(DependencyObject obj, IList value)
		{
			obj.SetValue(SelectedItemsListProperty, value);
		}

		/// <summary>
		/// Looks up the handler stored on the control and creates it on first assignment, so later
		/// reassignments reuse the same handler and its guard flag.
		/// </summary>
		private static void OnSelectedItemsListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var listView = d as ListBox;

			var handler = GetCollectionEventHandler(listView);
			if (handler == null)
			{
				handler = new CollectionEventHandler(listView);
				SetCollectionEventHandler(listView, handler);
			}

			// Removing before adding keeps a single SelectionChanged subscription however often
			// the list is reassigned.
			if (listView != null)
			{
				// add selected items in list view to selected items collection
				listView.SelectionChanged -= handler.OnListSelectionChanged;
				listView.SelectionChanged += handler.OnListSelectionChanged;
				// On assignment the view's selection wins: with A selected in the view and the new
				// list holding B and C, the list ends up holding only A.
				handler.UpdateSelectionBinding(listView);

				// listen for selection items collection change
				if (e.OldValue is INotifyCollectionChanged oldValue)
					oldValue.CollectionChanged -= handler.OnCollectionChanged;

				// The previous list is detached so it no longer drives this control; the
				// remove-then-add keeps at most one subscription on the new list.
				if (e.NewValue is INotifyCollectionChanged newValue)
				{
					newValue.CollectionChanged -= handler.OnCollectionChanged;
					newValue.CollectionChanged += handler.OnCollectionChanged;
				}
			}
		}

		public class CollectionEventHandler
		{
			/// <summary>
			/// True while either direction is copying. Clearing and refilling SelectedItems raises
			/// SelectionChanged, which reaches UpdateSelectionBinding; the flag makes that call
			/// return, as otherwise it would rewrite the bound list while OnCollectionChanged is
			/// still enumerating it.
			/// </summary>
			private bool _updatingView;

			public ListBox ListBox { get; set; }

			public CollectionEventHandler(ListBox listBox)
			{
				ListBox = listBox;
			}

			public void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
			{
				if (!_updatingView)
				{
					_updatingView = true;
					// The view selection is rebuilt from the whole bound list, so it matches
					// the list after any add, remove or reset.
					ListBox.SelectedItems.Clear();
					// A sender that is not an IList leaves the view with nothing selected.
					if (sender is IList list)
						foreach (var item in list)
							ListBox.SelectedItems.Add(item);
					_updatingView = false;
				}
			}

			public void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
			{
				if (sender is ListBox listView)
					UpdateSelectionBinding(listView);
			}

			/// <summary>
			/// Copies the view's selection into the bound list by clearing it and adding each
			/// selected item in view order; with no list bound it does nothing. The flag keeps the
			/// list's resulting CollectionChanged events from being copied back into the view.
			/// </summary>
			public void UpdateSelectionBinding(ListBox listView)
			{
				if (!_updatingView && listView != null)
				{
					_updatingView = true;
					var collection = GetSelectedItemsList(listView);
					if (collection != null)
					{
						collection.Clear();
						foreach (var item in listView.SelectedItems)
							collection.Add(item);
					}
					_updatingView = false;
				}
			}
		}

		public static CollectionEventHandler GetCollectionEventHandler(DependencyObject obj)
		{
			return (CollectionEventHandler)obj.GetValue(CollectionEventHandlerProperty);
		}

		public static void SetCollectionEventHandler(DependencyObject obj, CollectionEventHandler value)
		{
			obj.SetValue(CollectionEventHandlerProperty, value);
		}

		public static IList GetSelectedItemsMultiSelector(DependencyObject obj)
		{
			return (IList)obj.GetValue(SelectedItemsMultiSelectorProperty);
		}

		public static void SetSelectedItemsMultiSelector(DependencyObject obj, IList value)
		{
			obj.SetValue(SelectedItemsMultiSelectorProperty, value);
		}

		private static void OnSelectedItemsMultiSelectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var multiSelector = d as MultiSelector;

			var handler = GetMultiSelectorCollectionEventHandler(multiSelector);
			if (handler == null)
			{
				handler = new MultiSelectorCollectionEventHandler(multiSelector);
				SetMultiSelectorCollectionEventHandler(multiSelector, handler);
			}

			if (multiSelector != null)
			{
				// add selected items in list view to selected items collection
				multiSelector.SelectionChanged -= handler.OnListSelectionChanged;
				multiSelector.SelectionChanged += handler.OnListSelectionChanged;
				handler.UpdateSelectionBinding(multiSelector);

				// listen for selection items collection change
				if (e.OldValue is INotifyCollectionChanged oldValue)
					oldValue.CollectionChanged -= handler.OnCollectionChanged;

				if (e.NewValue is INotifyCollectionChanged newValue)
				{
					newValue.CollectionChanged -= handler.OnCollectionChanged;
					newValue.CollectionChanged += handler.OnCollectionChanged;
				}
			}
		}

		/// <summary>
		/// Mirrors CollectionEventHandler for MultiSelector targets: the same flag guard and
		/// whole-set copies, reading the list from SelectedItemsMultiSelector instead.
		/// </summary>
		public class MultiSelectorCollectionEventHandler
		{
			private bool _updatingView;

			public MultiSelector Selector { get; set; }

			public MultiSelectorCollectionEventHandler(MultiSelector selector)
			{
				Selector = selector;
			}

			public void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
			{
				if (!_updatingView)
				{
					_updatingView = true;
					// As in CollectionEventHandler, the selection is rebuilt from the whole
					// bound list.
					Selector.SelectedItems.Clear();
					if (sender is IList list)
						foreach (var item in list)
							Selector.SelectedItems.Add(item);
					_updatingView = false;
				}
			}

			public void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
			{
				if (sender is MultiSelector listView)
					UpdateSelectionBinding(listView);
			}

			public void UpdateSelectionBinding(MultiSelector listView)
			{
				if (!_updatingView && listView != null)
				{
					_updatingView = true;
					var collection = GetSelectedItemsMultiSelector(listView);
					if (collection != null)
					{
						collection.Clear();
						foreach (var item in listView.SelectedItems)
							collection.Add(item);
					}
					_updatingView = false;
				}
			}
		}

		public static MultiSelectorCollectionEventHandler GetMultiSelectorCollectionEventHandler(DependencyObject obj)
		{
			return (MultiSelectorCollectionEventHandler)obj.GetValue(MultiSelectorCollectionEventHandlerProperty);
		}

		public static void SetMultiSelectorCollectionEventHandler(DependencyObject obj, MultiSelectorCollectionEventHandler value)
		{
			obj.SetValue(MultiSelectorCollectionEventHandlerProperty, value);
		}

		public static object GetScrollToSelection(DependencyObject obj)
		{
			return (object)obj.GetValue(ScrollToSelectionProperty);
		}

		public static void SetScrollToSelection(DependencyObject obj, object value)
		{
			obj.SetValue(ScrollToSelectionProperty, value);
		}

		private static void OnScrollToSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var listView = d as ListBox;
			if (listView != null && e.NewValue != null)
				listView.ScrollIntoView(e.NewValue);
		}

		public static object GetMenuItemGlyphContent(DependencyObject obj)
		{
			return obj.GetValue(MenuItemGlyphContentProperty);
		}

		public static void SetMenuItemGlyphContent(DependencyObject obj, object value)
		{
			obj.SetValue(MenuItemGlyphContentProperty, value);
		}

		public static object GetFooterContent(DependencyObject obj)
		{
			return obj.GetValue(FooterContentProperty);
		}

		public static void SetFooterContent(DependencyObject obj, object value)
		{
			obj.SetValue(FooterContentProperty, value);
		}

		/// <summary>
		/// Reports whether the left Ctrl key is held; the right Ctrl key is not checked. When an
		/// application exists the check runs synchronously on its dispatcher thread, otherwise on
		/// the calling thread.
		/// </summary>
		public static bool IsDeveloperKey()
		{
			bool IsControlKeyDown()
			{
				return Keyboard.IsKeyDown(Key.LeftCtrl);
			}

			var dispatcher = System.Windows.Application.Current?.Dispatcher;
			if (dispatcher != null)
			{
				return dispatcher.Invoke<bool>(IsControlKeyDown);
			}

			return IsControlKeyDown();
		}

		/// <summary>
		/// Returns the element itself if it is a T, else its nearest visual ancestor of type T, or
		/// null once the walk passes the root.
		/// </summary>
		public static T VisualParentOfType<T>(this DependencyObject element) where T : class
		{
			if (element == null)
				return null;

			if (element is T)
				return element as T;

			return VisualTreeHelper.GetParent(element).VisualParentOfType<T>();
		}
	}
}
