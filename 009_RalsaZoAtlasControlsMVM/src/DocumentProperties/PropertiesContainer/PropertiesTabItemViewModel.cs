/*
 * One tab of the settings pane, holding a title, a content view model and toolbar commands. Title
 * and Content raise change notifications. Update forwards to the content only when the content
 * implements IUpdateListener, and otherwise does nothing.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Controls.MVM.Common;
using System.Collections.Generic;
using RalsaZo.Atlas.Controls.MVM.Panes;

namespace RalsaZo.Atlas.Controls.MVM.DocumentProperties.PropertiesContainer
{
	public class PropertiesTabItemViewModel : ViewModelBase, IUpdateListener
	{
		public PropertiesTabItemViewModel()
		{
			Commands = new List<CommandViewModel>();
		}
		public List<CommandViewModel> Commands { get; set; }

		private ViewModelBase _content;
		public ViewModelBase Content
		{
			get { return _content; }
			set { Set(() => Content, ref _content, value); }
		}

		private string _title;
		public string Title
		{
			get { return _title; }
			set { Set(() => Title, ref _title, value); }
		}

		public void Update()
		{
			(Content as IUpdateListener)?.Update();
		}
	}
}
