/*
 * Holds what one task pane displays, together with a back stack of earlier content. ShowDialog
 * pushes the current content onto History and shows a PaneItemViewModel whose BackCommand pops it
 * back. Every assignment through the Content property calls Update on content that is an
 * IUpdateListener.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders;

using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Controls.MVM.Panes
{
	/// <summary>
	/// This class is for attaching to the presenter content of atlasTab
	/// </summary>
	public class PaneViewModel : ViewModelBase, IViewPopup
	{
		private readonly Stack<ViewModelBase> _history = new Stack<ViewModelBase>();
		private ViewModelBase _content;
		private bool _isOpen;

		public ViewModelBase Content
		{
			get
			{
				return _content;
			}
			set
			{
				SetContent(value, true);
			}
		}

		public void SetContent(ViewModelBase content, bool isUpdate)
		{
			Set(() => Content, ref _content, content);
			if (isUpdate)
			{
				Update();
			}
		}

		public Stack<ViewModelBase> History
		{
			get
			{
				return _history;
			}
		}

		public void Update()
		{
			if (Content != null)
			{
				var updatable = Content as IUpdateListener;
				updatable?.Update();
			}
		}

		public void ShowDialog(ViewModelBase content)
		{
			// Null content is not pushed, so a dialog opened on an empty pane has nothing to go
			// back to.
			ViewModelBase currentContent = Content;
			if (currentContent != null)
			{
				History.Push(currentContent);
			}
			var dialog = new PaneItemViewModel(this, content, "Format column");
			Content = dialog;
		}

		public PaneItemViewModel ShowDialog(string title)
		{
			ViewModelBase currentContent = Content;
			if (currentContent != null)
			{
				History.Push(currentContent);
			}
			var dialog = new PaneItemViewModel(this, title);
			Content = dialog;
			return dialog;
		}

		public void GoBack()
		{
			// Pop throws on an empty stack, and the BackCommand guards against that through
			// CanGoBack; assigning Content here also runs Update on the restored page.
			Content = History.Pop();
		}

		public bool CanGoBack()
		{
			return History.Any();
		}

		public bool IsOpen
		{
			get
			{
				return _isOpen;
			}
			set
			{
				Set(() => IsOpen, ref _isOpen, value);

				if (!IsOpen)
				{
					// Closing clears the content but keeps History.
					Content = null;
				}
			}
		}
	}

	public class PaneItemViewModel : ViewModelBase, IUpdateListener
	{
		private readonly PaneViewModel _pane;
		private string _title;

		public PaneItemViewModel(PaneViewModel pane, ViewModelBase content, string title)
		{
			_pane = pane;
			Content = content;
			Title = title;
		}

		public PaneItemViewModel(PaneViewModel pane, string title)
		{
			_pane = pane;
			Title = title;
		}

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
		public ViewModelBase Content { get; set; }

		public RelayCommand BackCommand
		{
			get
			{
				// A new command is built on each read, and its CanExecute follows the pane's
				// History.
				return new RelayCommand(() => _pane.GoBack(), ()=> _pane.CanGoBack());
			}
		}

		public void Update()
		{
			// Only builder content is refreshed; other content ignores Update.
			if (Content is BuilderBaseViewModel builder)
			{
				builder.OnQueryChanged();
			}
		}
	}
}
