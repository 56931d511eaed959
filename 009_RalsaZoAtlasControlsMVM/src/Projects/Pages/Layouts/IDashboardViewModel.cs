/*
 * Dashboard model operations: select or close a pane, list the panes, hold the attached view, and
 * read or write the layout as a string.
 */
using RalsaZo.Atlas.Controls.MVM.Projects.Pages.Containers;
using System.Collections.Generic;

namespace RalsaZo.Atlas.Controls.MVM.Projects.Pages.Layouts
{
	public interface IDashboardViewModel
	{
		void SetSelectedItem(DashboardPaneViewModel pane);
		void ClosePane(DashboardPaneViewModel paneViewModel);
		IDashboardView View { get; set; }
		IList<DashboardPaneViewModel> GetPanes();
		string GetLayout();
		void SetLayout(string layout);
	}
}
