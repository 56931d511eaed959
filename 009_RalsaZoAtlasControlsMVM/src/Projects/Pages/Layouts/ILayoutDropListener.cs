/*
 * Receives a content container that was dropped onto a layout.
 */
using RalsaZo.Atlas.Controls.MVM.Projects.Pages.Containers;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Layouts
{
	public interface ILayoutDropListener
	{
		void DropContainer(IContentContainer container);
	}
}
