/*
 * A page container is a node that holds the content view model on display and a settable error
 * text.
 */
using RalsaZo.Atlas.Controls.MVM.Common;
using RalsaZo.Atlas.Controls.MVM.Projects.Pages.Contents;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Containers
{
	public interface IContentContainer : INode
	{
		ContentViewModelBase DisplayedContent { get; set; }

		string Error { get; set; }
	}
}
