/*
 * Notices the dashboard view receives: the model has loaded, panes were added or removed as
 * sequences, and the view was attached.
 */
using RalsaZo.Atlas.Controls.MVM.Projects.Pages.Containers;
using System.Collections.Generic;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Layouts
{
	public interface IDashboardView
	{
		void OnModelLoaded();
		void OnPanesAdded(IEnumerable<DashboardPaneViewModel> panes);
		void OnPanesRemoved(IEnumerable<DashboardPaneViewModel> panes);
		void OnViewAttached();
	}
}
